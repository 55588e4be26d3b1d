using System;
using System.Windows;

namespace View3DStructures
{
    /// <summary>
    /// Interaction logic for ViewOptions.xaml
    /// </summary>
    public partial class ViewOptions : Window
    {
        /// <summary>
        /// Contructor
        /// </summary>
        public ViewOptions()
        {
            InitializeComponent();
        }

        public int RenderWidth { get; set; }
        public int RenderHeight { get; set; }
        public bool IsAA { get; set; }

        /// <summary>
        /// 0 to 3, the subdivisions of the particle spheres
        /// </summary>
        public int LevelOfDetail { get; set; }

        /// <summary>
        /// 0: SimpleRendering.fx, 1: SpecRendering.fx
        /// </summary>
        public int ShadingQuality { get; set; }

        /// <summary>
        /// 0: transparent, 1: black, 2: white
        /// </summary>
        public int BackgroundID { get; set; }
        public bool OrthogonalProjection { get; set; }
        public bool ShowCoordinateSystem { get; set; }
        public bool IsStretch { get; set; }

        /// <summary>
        /// Updates UI to reflect the properties
        /// </summary>
        public void Update()
        {
            tbRenderWidth.Text = RenderWidth.ToString();
            tbRenderHeight.Text = RenderHeight.ToString();
            cbAA.IsChecked = IsAA;
            cbLevelOfDetail.SelectedIndex = LevelOfDetail;
            cbShadingQuality.SelectedIndex = ShadingQuality;
            cbBackground.SelectedIndex = BackgroundID;
            cbOrthogonalProjection.IsChecked = OrthogonalProjection;
            cbShowCoordinateSystem.IsChecked = ShowCoordinateSystem;
            cbStretch.IsChecked = IsStretch;
        }

        /// <summary>
        /// Updates the properties to reflect the UI; false when the size is not a whole number
        /// </summary>
        public bool Refresh()
        {
            IsAA = cbAA.IsChecked == true;
            LevelOfDetail = cbLevelOfDetail.SelectedIndex;
            ShadingQuality = cbShadingQuality.SelectedIndex;
            BackgroundID = cbBackground.SelectedIndex;
            OrthogonalProjection = cbOrthogonalProjection.IsChecked == true;
            ShowCoordinateSystem = cbShowCoordinateSystem.IsChecked == true;
            IsStretch = cbStretch.IsChecked == true;

            try
            {
                RenderWidth = int.Parse(tbRenderWidth.Text);
                RenderHeight = int.Parse(tbRenderHeight.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("Your input is not a number", "Please re-check your input",
                                MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called when Ok is pressed
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            if (Refresh())
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// Called when Cancel is pressed
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
