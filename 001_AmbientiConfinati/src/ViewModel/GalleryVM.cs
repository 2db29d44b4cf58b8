using System.Collections.Generic;
using System.Threading.Tasks;
using AmbientiConfinati.Funcs;
using AmbientiConfinati.Model;
using AmbientiConfinati.Resources.Dizionario;
using Xamarin.Forms;

namespace AmbientiConfinati.ViewModel
{
    /// <summary>
    /// Shows an assessment's photos one at a time, from the files kept in local application data.
    /// </summary>
    public class GalleryVM : AbstractViewModel
    {
        #region Private Fields
        private readonly List<FotoM> photos;
        private int current;
        #endregion

        #region Public Fields
        public string Title { get; set; }
        public ImageSource GalleryImage { get; set; }
        public string NomeCategoria { get; set; }

        /// <summary>
        /// Handed over by the page, which removes the delete item for a case study.
        /// </summary>
        public IList<ToolbarItem> ToolbarItems { get; set; }
        public ToolbarItem DeletePhoto { get; set; }
        #endregion

        #region Costructors
        /// <summary>
        /// Every photo of the assessment.
        /// </summary>
        public GalleryVM(string guid) : this(App.Database.GetPhotosEval(guid))
        {
        }

        /// <summary>
        /// The photos of one category of the assessment.
        /// </summary>
        public GalleryVM(string guid, int cat) : this(App.Database.GetPhotosCat(guid, cat))
        {
        }

        private GalleryVM(List<FotoM> list)
        {
            Title = Dictionary.Gallery;
            photos = list;
            current = 0;
            if (photos.Count > 0)
            {
                ShowImage();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Does nothing at the last photo: there is no wrap-around.
        /// </summary>
        public void ShowNextImage()
        {
            if (current < photos.Count - 1)
            {
                current++;
                ShowImage();
            }
        }

        /// <summary>
        /// Does nothing at the first photo.
        /// </summary>
        public void ShowPrevImage()
        {
            if (current > 0)
            {
                current--;
                ShowImage();
            }
        }

        /// <summary>
        /// Removes the shown photo's row and file, then shows the next one (the previous one when
        /// it was the last), or leaves the page when none is left.
        /// </summary>
        public async Task DeleteImage()
        {
            var foto = photos[current];
            App.Database.DeleteFoto(foto);
            File_utils.DeleteFile(File_utils.SetFolderPath(File_utils.GetLocalApplicationData(), foto.Name));
            photos.RemoveAt(current);

            if (photos.Count == 0)
            {
                await Navigation.PopAsync();
                return;
            }

            if (current == photos.Count)
            {
                current--;
            }
            ShowImage();
        }

        /// <summary>
        /// Shows photos[current] with its category and question (NumQuest counts from 0).
        /// </summary>
        private void ShowImage()
        {
            var foto = photos[current];
            GalleryImage = ImageSource.FromFile(File_utils.SetFolderPath(File_utils.GetLocalApplicationData(), foto.Name));
            NomeCategoria = EvalFuncs.CategoriaFromIntToString(foto.IdCat) + " - " + Dictionary.QuestionNum + " " + (foto.NumQuest + 1);
            OnPropertyChanged(nameof(GalleryImage));
            OnPropertyChanged(nameof(NomeCategoria));
        }
        #endregion
    }
}
