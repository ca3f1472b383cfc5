/*
 * Holds one category's size, starting at 0, and its display text, starting at "-".
 */
namespace BrateLin.Entities
{
    public class SizeObject
    {
        public float Size = 0;
        public string ReadableSize = "-";
    }
}
