/*
 * Declares an empty class with no members inside the SpineTest namespace.
 */
using UnityEngine;

namespace Assets.Scripts.SpineTest
{
    class Marissa
    {
    }
}
