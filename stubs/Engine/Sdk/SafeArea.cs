// Stand-in for Crystal.SafeArea: keeps the chosen simulation (None, or 1 = the notched-phone simulation); nothing is moved.
namespace Crystal
{
    public class SafeArea
    {
        public enum SimDevice { None, iPhoneX }
        public static SimDevice Sim { get; set; }
    }
}
