/*
 * Builds the evaluation page's visual tree in code: three toolbar commands, then a two-row grid
 * with a colored header (short outcome plus save image) above a scrolling body with collapsible
 * outcome and category sections. Almost every text, image, color, visibility and tap is bound by
 * path name, so the binding context must expose those names, and nothing here checks that they
 * exist. The four category cards come from one template whose paths get a suffix. The named fields
 * are assigned only after the whole tree is built.
 */
using Xamarin.Forms;

namespace AmbientiConfinati.Views {

    public partial class Evaluation : CoolContentPage {

        /// <summary>
        /// The named elements, private fields as XAML generates them for x:Name; InitializeComponent
        /// assigns them and Evaluation.xaml.cs reads them.
        /// </summary>
        private ToolbarItem LegendIco;
        private ToolbarItem GalleryIco;
        private ToolbarItem EditDetailsIco;
        private ScrollView ScrollView;
        private StackLayout EsitoStackTitle;
        private Image EsitoArrow;
        private StackLayout EsitoStack;
        private Image EsitoLegend;
        private StackLayout CatStackTitle;
        private Image CatArrow;
        private StackLayout CatStack;

        /// <summary>
        /// The named fields stay null until the final block of assignments here runs, so they
        /// cannot be read before this method returns.
        /// </summary>
        private void InitializeComponent() {
            this.SetBinding(Page.TitleProperty, "Title");
            this.SetValue(CoolContentPage.EnableBackButtonOverrideProperty, true);

            var legendIco = new ToolbarItem { Order = ToolbarItemOrder.Primary, Icon = "Tb_InfoIco.png", Priority = 0 };
            legendIco.SetBinding(MenuItem.CommandProperty, new Binding("Tb_OpenLegendCmd", BindingMode.TwoWay));
            this.ToolbarItems.Add(legendIco);

            var galleryIco = new ToolbarItem { Order = ToolbarItemOrder.Primary, Icon = "Tb_GalleryIco.png", Priority = 1 };
            galleryIco.SetBinding(MenuItem.CommandProperty, new Binding("Tb_OpenGalleryCmd", BindingMode.TwoWay));
            this.ToolbarItems.Add(galleryIco);

            var editDetailsIco = new ToolbarItem { Order = ToolbarItemOrder.Primary, Icon = "Tb_AddIco.png", Priority = 2 };
            editDetailsIco.SetBinding(MenuItem.CommandProperty, new Binding("Tb_EditDetailsCmd", BindingMode.TwoWay));
            this.ToolbarItems.Add(editDetailsIco);

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Header with the short outcome and the save button
            var esitoShortLabel = new Label {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            esitoShortLabel.SetBinding(Label.TextProperty, "EsitoShortTxt");
            esitoShortLabel.SetBinding(Label.TextColorProperty, "EsitoShortColor");

            var esitoShortStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            esitoShortStack.GestureRecognizers.Add(CreateTap("ShowHideEsito"));
            esitoShortStack.Children.Add(esitoShortLabel);

            var saveImage = new Image {
                WidthRequest = 40,
                HeightRequest = 40,
                Scale = 1,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(2)
            };
            saveImage.SetBinding(Image.SourceProperty, "SaveImg");
            saveImage.SetBinding(VisualElement.IsVisibleProperty, "SaveImgVis");
            saveImage.GestureRecognizers.Add(CreateTap("SaveEval"));

            var headerStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(-10)
            };
            headerStack.Children.Add(esitoShortStack);
            headerStack.Children.Add(saveImage);

            var headerFrame = new Frame {
                HasShadow = true,
                VerticalOptions = LayoutOptions.Start,
                Content = headerStack
            };
            headerFrame.SetBinding(VisualElement.BackgroundColorProperty, "EsitoColor");
            headerFrame.SetBinding(Frame.BorderColorProperty, "EsitoColor");
            Grid.SetRow(headerFrame, 0);
            Grid.SetColumn(headerFrame, 0);
            grid.Children.Add(headerFrame);

            // Scrollable body
            var scrollView = new ScrollView {
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Padding = new Thickness(0, 0, 0, 10),
                Margin = new Thickness(0, -5, 0, 0)
            };
            Grid.SetRow(scrollView, 1);
            Grid.SetColumn(scrollView, 0);

            var contentStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Outcome section title
            var esitoStackTitle = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5),
                BackgroundColor = Resource<Color>("EsitoBg")
            };
            esitoStackTitle.SetBinding(VisualElement.IsVisibleProperty, "EsitoStackTitleVis");
            esitoStackTitle.GestureRecognizers.Add(CreateTap("ShowHideEsito"));

            var esitoArrow = new Image {
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 20,
                HeightRequest = 20
            };
            esitoArrow.SetBinding(Image.SourceProperty, "EsitoArrowImg");
            esitoStackTitle.Children.Add(esitoArrow);

            var esitoTitleLabel = new Label {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Margin = new Thickness(-20, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            esitoTitleLabel.SetBinding(Label.TextProperty, "EsitoTitle");
            esitoTitleLabel.SetBinding(Label.TextColorProperty, "EsitoColor");
            esitoStackTitle.Children.Add(esitoTitleLabel);
            contentStack.Children.Add(esitoStackTitle);

            // Outcome section body
            var esitoStack = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10),
                BackgroundColor = Resource<Color>("EsitoBg")
            };
            esitoStack.SetBinding(VisualElement.IsVisibleProperty, "EsitoStackVis");

            var esitoLegend = new Image {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 10)
            };
            esitoLegend.SetBinding(VisualElement.IsVisibleProperty, "EsitoLegendVis");
            esitoLegend.SetBinding(Image.SourceProperty, "EsitoLegendImg");
            esitoStack.Children.Add(esitoLegend);

            var esitoTxtLabel = new Label {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            esitoTxtLabel.SetBinding(Label.TextProperty, "EsitoTxt");
            esitoStack.Children.Add(esitoTxtLabel);
            contentStack.Children.Add(esitoStack);

            // Categories section title
            var catStackTitle = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5)
            };
            catStackTitle.SetBinding(VisualElement.IsVisibleProperty, "CatStackTitleVis");
            catStackTitle.GestureRecognizers.Add(CreateTap("ShowHideCat"));

            var catArrow = new Image {
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 20,
                HeightRequest = 20
            };
            catArrow.SetBinding(Image.SourceProperty, "CatArrowImg");
            catStackTitle.Children.Add(catArrow);

            var catsTitleLabel = new Label {
                Style = Resource<Style>("TitleSettings"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(-20, 0, 0, 0)
            };
            catsTitleLabel.SetBinding(Label.TextProperty, "CatsTitle");
            catStackTitle.Children.Add(catsTitleLabel);
            contentStack.Children.Add(catStackTitle);

            // Categories section body
            var catStack = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            catStack.SetBinding(VisualElement.IsVisibleProperty, "CatStackVis");
            catStack.Children.Add(CreateCategoryFrame(""));
            catStack.Children.Add(CreateCategoryFrame("1"));
            catStack.Children.Add(CreateCategoryFrame("2"));
            catStack.Children.Add(CreateCategoryFrame("3"));
            contentStack.Children.Add(catStack);

            scrollView.Content = contentStack;
            grid.Children.Add(scrollView);
            this.Content = grid;

            this.LegendIco = legendIco;
            this.GalleryIco = galleryIco;
            this.EditDetailsIco = editDetailsIco;
            this.ScrollView = scrollView;
            this.EsitoStackTitle = esitoStackTitle;
            this.EsitoArrow = esitoArrow;
            this.EsitoStack = esitoStack;
            this.EsitoLegend = esitoLegend;
            this.CatStackTitle = catStackTitle;
            this.CatArrow = catArrow;
            this.CatStack = catStack;
        }

        /// <summary>
        /// The index is appended to every path. For example, "" binds CatImg, SolVis and OpenQuest,
        /// while "2" binds CatImg2, Sol2Vis and OpenQuest2.
        /// </summary>
        private static Frame CreateCategoryFrame(string index) {
            var catImage = new Image { Style = Resource<Style>("ImgCat") };
            catImage.SetBinding(Image.SourceProperty, "CatImg" + index);
            // The image, the title and the completed row all bind to the same OpenQuest command,
            // so tapping any of them has the same effect.
            catImage.GestureRecognizers.Add(CreateTap("OpenQuest" + index));

            var catTitleLabel = new Label { Style = Resource<Style>("TitleCat") };
            catTitleLabel.SetBinding(Label.TextProperty, "CatTitle" + index);
            catTitleLabel.GestureRecognizers.Add(CreateTap("OpenQuest" + index));

            var completedStack = CreateCategoryRow("CatCompleted" + index, "CatCompletedLbl" + index, "OpenQuest" + index);

            var solutionsStack = CreateCategoryRow("CatSolutions" + index, "CatSolutionsLbl" + index, "OpenSolutions" + index);
            solutionsStack.SetBinding(VisualElement.IsVisibleProperty, "Sol" + index + "Vis");

            var warningsStack = CreateCategoryRow("CatWarnings" + index, "CatWarningsLbl" + index, "OpenWarnings" + index);
            warningsStack.SetBinding(VisualElement.IsVisibleProperty, "Warn" + index + "Vis");

            var detailsStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(10, 0, 0, 0)
            };
            detailsStack.Children.Add(catTitleLabel);
            detailsStack.Children.Add(completedStack);
            detailsStack.Children.Add(solutionsStack);
            detailsStack.Children.Add(warningsStack);

            var categoryStack = new StackLayout { Style = Resource<Style>("SLEvaluationCat") };
            categoryStack.Children.Add(catImage);
            categoryStack.Children.Add(detailsStack);

            return new Frame {
                Style = Resource<Style>("FrameEvaluation"),
                Content = categoryStack
            };
        }

        /// <summary>
        /// The tap recognizer sits on the row itself, so tapping either the image or the label
        /// fires the command.
        /// </summary>
        private static StackLayout CreateCategoryRow(string imagePath, string labelPath, string commandPath) {
            var row = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            row.GestureRecognizers.Add(CreateTap(commandPath));

            var image = new Image { Style = Resource<Style>("ImgEvaluationCat") };
            image.SetBinding(Image.SourceProperty, imagePath);
            row.Children.Add(image);

            var label = new Label { Style = Resource<Style>("LabelEvaluationCat") };
            label.SetBinding(Label.TextProperty, labelPath);
            row.Children.Add(label);

            return row;
        }

        /// <summary>
        /// Each call creates a new recognizer with its own binding, because a recognizer belongs to
        /// exactly one element.
        /// </summary>
        private static TapGestureRecognizer CreateTap(string commandPath) {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, BindingMode.TwoWay));
            return tap;
        }

        /// <summary>
        /// The key must already be in the application resources. A missing key or a value of a
        /// different type throws here, while the page is being built.
        /// </summary>
        private static T Resource<T>(string key) {
            return (T)Application.Current.Resources[key];
        }
    }
}
