using SQLite;

namespace AmbientiConfinati.Model
{
    /// <summary>
    /// One app setting, stored as text under its key (the keys are AppConstants.DbSettingKeys).
    /// </summary>
    public class SettingM
    {
        /// <summary>
        /// Key is the SQLite primary key, so saving a setting again replaces its row.
        /// </summary>
        [PrimaryKey]
        public string Key { get; set; }
        public string Value { get; set; }

        #region COSTRUTTORI

        /// <summary>
        /// Needed by SQLite-net to build the rows it reads.
        /// </summary>
        public SettingM()
        {
            Key = "";
            Value = "";
        }

        public SettingM(string key, string value)
        {
            Key = key;
            Value = value;
        }

        #endregion
    }
}
