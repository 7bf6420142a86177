/*
 * Instantiates the gameManager prefab in Awake only while GameManager.Instance is null, so no
 * second copy is made once one exists.
 */
using UnityEngine;

public class Loader : MonoBehaviour
{
    public GameObject gameManager;
    public GameObject soundManager;

    private void Awake()
    {
        if(GameManager.Instance == null){
            Instantiate(gameManager);
        }
    }
}
