/*
 * Sets the page's texts and link commands once, in the constructor, from the Dictionary resources
 * and AppConstants; these auto-property setters raise no change event, so values assigned after
 * the page binds would not reach it.
 */
using System.Windows.Input;
using Xamarin.Forms;
using AmbientiConfinati.Data;
using AmbientiConfinati.Funcs;
using AmbientiConfinati.Resources.Dizionario;

namespace AmbientiConfinati.ViewModel
{
    /// <summary>
    /// Useful-links page: four documents, each opened in the browser at the address of the same
    /// index in AppConstants.UsefulLinks.
    /// </summary>
    public class LinkUtiliVM : AbstractViewModel
    {
        public string Title { get; set; }
        public string DocsTitle { get; set; }
        public ImageSource Arrow_Img { get; set; }

        #region Links
        public string Read1 { get; set; }
        public string Read2 { get; set; }
        public string Read3 { get; set; }
        public string Read4 { get; set; }

        public ICommand Read1Cmd { get; set; }
        public ICommand Read2Cmd { get; set; }
        public ICommand Read3Cmd { get; set; }
        public ICommand Read4Cmd { get; set; }
        #endregion

        public LinkUtiliVM()
        {
            Title = Dictionary.Useful_links;
            DocsTitle = Dictionary.DocsTitle;
            // The icon is an embedded resource whose name is AppConstants.embeddedIcons followed
            // by the file name.
            Arrow_Img = ImageSource.FromResource(AppConstants.embeddedIcons + "arrow.png");

            #region Links
            Read1 = Dictionary.Read1;
            Read2 = Dictionary.Read2;
            Read3 = Dictionary.Read3;
            Read4 = Dictionary.Read4;

            // Each command pairs ReadN with UsefulLinks[N-1] and reads that entry when tapped, not
            // when built; UsefulLinks needs at least four entries, or Read4Cmd fails with an index
            // out of range.
            Read1Cmd = new Command(() => Web_utils.OpenUri(AppConstants.UsefulLinks[0]));
            Read2Cmd = new Command(() => Web_utils.OpenUri(AppConstants.UsefulLinks[1]));
            Read3Cmd = new Command(() => Web_utils.OpenUri(AppConstants.UsefulLinks[2]));
            Read4Cmd = new Command(() => Web_utils.OpenUri(AppConstants.UsefulLinks[3]));
            #endregion
        }
    }
}
