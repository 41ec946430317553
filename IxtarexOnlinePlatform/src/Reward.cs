/*
 * Holds an item string and its integer quantity as a value.
 */
namespace Ixtarex.OnlinePlatform
{
    public struct Reward
    {
        public string Item { get; set; }
        public int Quantity { get; set; }
    }
}
