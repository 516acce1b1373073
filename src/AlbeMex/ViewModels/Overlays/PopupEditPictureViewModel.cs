/*
 * Backs a popup where the user zooms and pans an image inside a fixed 522 by 435 container, then
 * crops it into a profile picture. The zoom buttons step ImageScale by 0.1 between 1 and 3, and
 * OffsetX and OffsetY come from the view. CropAndSaveCommand hands these values to the files
 * service, passes the returned path to the caller's setter and dismisses. _scaleDown is updated
 * only inside the ImageStretch getter, so that getter must be read before cropping for a large
 * image to be scaled correctly.
 */
using Avalonia;
using Avalonia.Media.Imaging;
using AlbeMex.Services;
using ReactiveUI;
using System;
using System.IO;
using System.Windows.Input;

namespace AlbeMex.ViewModels.Overlays
{
    public class PopupEditPictureViewModel : ViewModelBase
    {
        #region members

        /// <summary>
        /// Starts at 2.0, midway between the minimum and maximum scale.
        /// </summary>
        private double _imageScale = 2.0;
        /// <summary>
        /// Shrink ratio of a large image on screen; it stays 1.0 until ImageStretch finds the image
        /// at least as large as the container in one dimension.
        /// </summary>
        private double _scaleDown = 1.0;
        private double _offsetX = 0.0;
        private double _offsetY = 0.0;

        private const double ZoomStep = 0.1;

        #endregion members

        #region properties

        public double MinimumScale { get; } = 1.0;

        public double MaximumScale { get; } = 3.0;

        public double HeightOfContainer { get; } = 435.0;

        public double WidthOfContainer { get; } = 522.0;

        #endregion properties

        #region constructor

        public PopupEditPictureViewModel(Action dismiss, Uri imageUri, IFilesService filesService, Action<string> setProfilePicture)
        {
            ClickBackgroundCommand = ReactiveCommand.Create(dismiss);
            ClickCloseButtonCommand = ReactiveCommand.Create(dismiss);
            ClickCancelButtonCommand = ReactiveCommand.Create(dismiss);

            CropAndSaveCommand = ReactiveCommand.Create(() =>
            {
                string imageFileName = Path.GetFileNameWithoutExtension(imageUri.AbsoluteUri);
                Bitmap croppedImage = new(imageUri.LocalPath);
                // The scale passed is the view zoom divided by _scaleDown: a 1044x870 image gives
                // max(1044/522, 870/435) = 2, so a zoom of 2.0 becomes 1.0.
                string localPathOfCroppedImage = filesService.CropAndSaveImage(
                    sourceImage: croppedImage,
                    widthOfContainer: WidthOfContainer,
                    heightOfContainer: HeightOfContainer,
                    offsetX: OffsetX,
                    offsetY: OffsetY,
                    imageScale: ImageScale / _scaleDown,
                    fileName: imageFileName
                );

                setProfilePicture(localPathOfCroppedImage);
                // Dismiss runs last, after the caller has received the new picture path.
                dismiss();
            });

            ClickMinusButtonCommand = ReactiveCommand.Create(() =>
            {
                // The guard and clamp keep the scale at 1.0 or above, e.g. 1.05 minus 0.1 becomes
                // 1.0 rather than 0.95.
                if (ImageScale > MinimumScale)
                {
                    ImageScale = Math.Max(MinimumScale, ImageScale - ZoomStep);
                }
            });

            ClickPlusButtonCommand = ReactiveCommand.Create(() =>
            {
                if (ImageScale < MaximumScale)
                {
                    ImageScale = Math.Min(MaximumScale, ImageScale + ZoomStep);
                }
            });

            ImageUri = imageUri;
            // The overlay rectangle covers the container, and the circle takes half the shorter
            // side as its radius (435 / 2 = 217.5), centred at (261, 217.5).
            RectangleRect = new Rect(0, 0, WidthOfContainer, HeightOfContainer);
            Radius = Math.Min(WidthOfContainer, HeightOfContainer) / 2.0;
            Center = new Point(WidthOfContainer / 2.0, HeightOfContainer / 2.0);
        }

        #endregion constructor

        #region commands

        public ICommand ClickBackgroundCommand { get; }

        public ICommand ClickCloseButtonCommand { get; }

        public ICommand ClickCancelButtonCommand { get; }

        public ICommand CropAndSaveCommand { get; }

        public ICommand ClickMinusButtonCommand { get; }

        public ICommand ClickPlusButtonCommand { get; }

        #endregion commands

        #region properties

        public Uri ImageUri { get; }

        public double ImageScale
        {
            get => _imageScale;
            set => this.RaiseAndSetIfChanged(ref _imageScale, value);
        }

        public double OffsetX
        {
            get => _offsetX;
            set => this.RaiseAndSetIfChanged(ref _offsetX, value);
        }

        public double OffsetY
        {
            get => _offsetY;
            set => this.RaiseAndSetIfChanged(ref _offsetY, value);
        }

        public string ImageStretch
        {
            get
            {
                // Each read of this property opens the image file again from its local path.
                Bitmap bitmap = new(ImageUri.LocalPath);

                // An image smaller than the container in both dimensions is shown at natural size
                // and leaves _scaleDown unchanged.
                if (bitmap.PixelSize.Width < WidthOfContainer && bitmap.PixelSize.Height < HeightOfContainer)
                {
                    return "None";
                }

                // The larger ratio is used so the whole image fits, e.g. a 1566x435 image gives
                // max(3, 1) = 3.
                _scaleDown = Math.Max(bitmap.PixelSize.Width / WidthOfContainer, bitmap.PixelSize.Height / HeightOfContainer);
                return "Uniform";
            }
        }

        public Rect RectangleRect { get; }

        public double Radius { get; }

        public Point Center { get; }

        #endregion properties
    }
}
