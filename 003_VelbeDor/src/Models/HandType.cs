/*
 * Which hand a reading or glove belongs to; None is 0, the enum's default value.
 */
namespace VelbeDor.Models
{
    public enum HandType : int
    {
        None = 0,
        Left = 1,
        Right = 2,
    }
}
