namespace AmbientiConfinati.Data
{
    /// <summary>
    /// Popups.
    /// </summary>
    public enum EnumPopups { Initial, Disclaimer, EvalAvvertimenti, EvalWarning, LoginHelp, SignupWarning, EvalDwn, Privacy, OSCredits, LegendaVal, EvalUpl, ShowLinks, LoginError }
}
