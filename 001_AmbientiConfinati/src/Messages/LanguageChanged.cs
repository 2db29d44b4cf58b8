/*
 * A message object carrying whether the language changed; the parameterless constructor sets the
 * flag to false.
 */
namespace AmbientiConfinati.Messages
{
    public class LanguageChanged
    {
        public bool Changed { get; set; }

        public LanguageChanged()
        {
            Changed = false;
        }


        public LanguageChanged(bool changed)
        {
            this.Changed = changed;
        }
    }
}
