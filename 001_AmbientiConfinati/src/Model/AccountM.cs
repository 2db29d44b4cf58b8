/*
 * An SQLite-mapped account row keyed by email; each constructor sets every string property, using
 * empty strings for the ones not passed, so none start null.
 */
using SQLite;

namespace AmbientiConfinati.Model
{
    public class AccountM
    {
        /// <summary>
        /// This is the primary key, so the table holds at most one row per Email value.
        /// </summary>
        [PrimaryKey]
        public string Email { get; set; }
        public string CodiceApp { get; set; }
        public string NameD { get; set; }
        public string KeyDevice { get; set; }

        public string RagioneSociale { get; set; }

        #region COSTRUTTORI

        public AccountM()
        {
            Email = "";
            CodiceApp = "";
            KeyDevice = "";
            NameD = "";
            RagioneSociale = "";
        }

        /// <summary>
        /// The password argument is stored in CodiceApp.
        /// </summary>
        public AccountM(string email, string password)
        {
            Email = email;
            CodiceApp = password;
            KeyDevice = "";
            NameD = "";
            RagioneSociale = "";
        }

        public AccountM(string email, string password, string kdev, string nameD, string rsoc)
        {
            Email = email;
            CodiceApp = password;
            KeyDevice = kdev;
            NameD = nameD;
            RagioneSociale = rsoc;
        }

        #endregion
    }
}
