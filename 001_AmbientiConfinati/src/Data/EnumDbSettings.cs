namespace AmbientiConfinati.Data
{
    /// <summary>
    /// DB Settings.
    /// </summary>
    public enum EnumDbSettings { VERSION_APP, LANG, INITIAL_ALERT, LOGGED, CURRENT_EVAL };
}
