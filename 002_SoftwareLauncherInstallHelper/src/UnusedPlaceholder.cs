/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace Software_Launcher_InstallHelper
{
    public class UnusedPlaceholder
    {
        public UnusedPlaceholder()
        {
        }
    }
}
