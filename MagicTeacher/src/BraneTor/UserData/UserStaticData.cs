/*
 * Process-wide static fields holding the logged-in user's ID, paid flag and bind-order flag.
 */
namespace BraneTor.UserData
{
    public class UserStaticData
    {
        public static bool isPaid { get; set; }
        public static bool isBindPepOrder { get; set; }

        public static string userId { get; set; }
    }
}
