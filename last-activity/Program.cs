/*
 * Returns the current session's idle seconds as the process exit code.
 */
namespace last_activity
{
    public class Program
    {
        public static int Main(string[] args)
        {
                        LastInputInfo lii = new LastInputInfo();
                        return lii.IdleTime();
        }
    }
}
