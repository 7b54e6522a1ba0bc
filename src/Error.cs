/*
 * Pairs an integer error number with text describing the error.
 */
namespace Eltavik
{
    struct Error
    {
        public int errno;
        public string info;
    }
}
