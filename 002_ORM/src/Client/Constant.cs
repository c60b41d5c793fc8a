/*
 * Holds three integer constants named for upgrade and directory-size outcomes.
 */
namespace PELRARA
{
    public class Constant
    {
        public const int UPGRADE_TRUE = 101;
        public const int UPGRADE_FALSE = 102;
        public const int DIR_SIZE_EXCEEDED = 103;
    }
}
