/*
 * A message carrying a login flag that is fixed at construction and defaults to false.
 */
namespace AmbientiConfinati.Messages
{
    public class UserLogged
    {
        public bool Logged { get; private set; }

        public UserLogged(bool logged = false)
        {
            Logged = logged;
        }
    }
}
