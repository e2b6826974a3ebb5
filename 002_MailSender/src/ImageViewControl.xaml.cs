/*
 * A list tile for one ImageAttachment taken from its DataContext. It animates between a big layout
 * when the wizard is hidden and a small one when it is shown, rotates to the attachment's angle
 * and offers preview and delete on hover. Loaded chooses the starting layout from
 * AppInfo.IsWizardShown and plays a cloned load storyboard whose completion starts the rotation.
 * It also subscribes to the main window's wizard visibility event until Unloaded. Delete plays an
 * animation first and only removes the attachment through ListBoxItemManager once that animation
 * completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MailSender.Classes;
using MailSender.Interfaces;

namespace MailSender
{
    /// <summary>
    /// Interaction logic for ImageViewControl.xaml
    /// </summary>
    public partial class ImageViewControl
    {
        private ListBoxItemManager listManager = new ListBoxItemManager();
        /// <summary>
        /// Copied from the attachment's RotationItemAngle on load; board_Completed animates the
        /// tile to it.
        /// </summary>
        private int angle = 0;
        /// <summary>
        /// Null until Loaded reads the DataContext; deleteImage_Click sets it again from the
        /// button's DataContext.
        /// </summary>
        private ImageAttachment image;
        /// <summary>
        /// Tracks whether the name label is centred, so each resize changes the layout only when
        /// the label crosses 180.
        /// </summary>
        private bool centerPosition = true;
        /// <summary>
        /// Margin used in big mode (wizard hidden); smallItemMode is used while the wizard is
        /// shown.
        /// </summary>
        private Thickness bigItemMode = new Thickness(18);
        private Thickness smallItemMode = new Thickness(4);

        public ImageViewControl()
        {
            InitializeComponent();
            this.init();
        }

        private void init()
        {
            // Hover controls start hidden and appear only when the pointer enters an enabled tile.
            this.deleteImageButton.Visibility = Visibility.Hidden;
            this.previewImageGrid.Visibility = Visibility.Hidden;
            this.deleteImageButton.Click += new EventHandler(this.deleteImage_Click);
            this.MouseEnter += new MouseEventHandler(this.control_MouseEnter);
            this.MouseLeave += new MouseEventHandler(this.control_MouseLeave);
            this.previewImageView.MouseEnter += new MouseEventHandler(this.previewImageView_MouseEnter);
            this.previewImageView.MouseLeave += new MouseEventHandler(this.previewImageView_MouseLeave);
            this.previewImageView.MouseUp += new MouseButtonEventHandler(this.previewImageView_MouseUp);
            this.Loaded += new RoutedEventHandler(this.ImageViewControl_Loaded);
            // The tile hears the long-lived window event only while it is loaded, so a removed
            // tile is let go.
            this.Unloaded += (sender, e) => AppInfo.MainWindow.IsWizardVisible -= new MainWindow.WizardVisibilityHandler(this.MainWindow_IsVisibility);
            this.displayNameLabel.SizeChanged += new SizeChangedEventHandler(this.displayNameLabel_SizeChanged);
        }

        private void previewImageView_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Finds this tile's attachment in the shared collection so the preview opens on it and
            // can step to its neighbours.
            int imageIndex = AppInfo.Mail.Attachments.IndexOf(this.image);
            ImagePreviewWindow imagePreviewWindow = new ImagePreviewWindow(AppInfo.Mail.Attachments,
                imageIndex);
            imagePreviewWindow.ShowModal(AppInfo.MainWindow);

            // Hover controls are reset to hidden once ShowModal returns.
            this.deleteImageButton.Visibility = Visibility.Hidden;
            this.previewImageGrid.Visibility = Visibility.Hidden;
        }

        private void previewImageView_MouseLeave(object sender, MouseEventArgs e)
        {
            Image currentImage = sender as Image;
            currentImage.Opacity = 0.6;
        }

        private void previewImageView_MouseEnter(object sender, MouseEventArgs e)
        {
            Image currentImage = sender as Image;
            currentImage.Opacity = 1;
        }

        private void displayNameLabel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width;
            // A reported width of exactly 10 is ignored. Below 180 the label is centred with a
            // bottom margin of 15; above 180 it is left-aligned with side margins of 12. Exactly
            // 180 changes nothing. For example, growing to 200 while centred switches to left
            // alignment, and shrinking back to 150 centres it again.
            if (this.displayNameLabel.ActualWidth != 10)
            {
                width = this.displayNameLabel.ActualWidth;
                if (width < 180 && !this.centerPosition)
                {
                    this.displayNameLabel.Margin = new Thickness(0, 0, 0, 15);
                    this.displayNameLabel.HorizontalAlignment = HorizontalAlignment.Center;
                    this.centerPosition = true;
                }
                if (width > 180 && this.centerPosition)
                {
                    this.displayNameLabel.Margin = new Thickness(12, 0, 12, 15);
                    this.displayNameLabel.HorizontalAlignment = HorizontalAlignment.Left;
                    this.centerPosition = false;
                }
            }
        }

        private void MainWindow_IsVisibility(bool isWizardVisible)
        {
            if (isWizardVisible)
            {
                // Entering the wizard applies the small margin at once, but the label and tesa
                // markers are collapsed only when WizardEnter completes.
                Storyboard wizardEnter = (Storyboard)Resources["WizardEnter"];
                wizardEnter.Completed += storyWizardEnter_Completed;
                BeginStoryboard(wizardEnter);
                Margin = smallItemMode;
            }
            else
            {
                // Leaving the wizard restores the label and markers before WizardLeave plays. A
                // TesaCount of 1 shows the left-bottom marker, 2 the right-top one, and any other
                // value (0 included) shows both.
                if (image != null)
                {
                    displayNameLabel.Visibility = Visibility.Visible;
                    switch (image.TesaCount)
                    {
                        case 1:
                            tesaLeftBottom.Visibility = Visibility.Visible;
                            break;
                        case 2:
                            tesaRightTop.Visibility = Visibility.Visible;
                            break;
                        default:
                            tesaLeftBottom.Visibility = Visibility.Visible;
                            tesaRightTop.Visibility = Visibility.Visible;
                            break;
                    }
                }
                Margin = bigItemMode;
                BeginStoryboard((Storyboard)Resources["WizardLeave"]);
            }
        }

        void storyWizardEnter_Completed(object sender, EventArgs e)
        {
            this.displayNameLabel.Visibility = Visibility.Collapsed;
            this.tesaLeftBottom.Visibility = Visibility.Collapsed;
            this.tesaRightTop.Visibility = Visibility.Collapsed;
        }

        void ImageViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement content = sender as FrameworkElement;
            // The sender is this control, whose DataContext must be an ImageAttachment.
            image = (ImageAttachment)content.DataContext;
            AppInfo.MainWindow.IsWizardVisible += new MainWindow.WizardVisibilityHandler(this.MainWindow_IsVisibility);
            this.angle = image.RotationItemAngle;
            Storyboard loadBigItemModeStoryboard;
            // With the wizard hidden the tile starts big with its tesa markers. Otherwise it takes
            // its width and delete scale from AppInfo and collapses its name label.
            if (!AppInfo.IsWizardShown)
            {
                switch (image.TesaCount)
                {
                    case 1:
                        tesaLeftBottom.Visibility = Visibility.Visible;
                        break;
                    case 2:
                        tesaRightTop.Visibility = Visibility.Visible;
                        break;
                    default:
                        tesaLeftBottom.Visibility = Visibility.Visible;
                        tesaRightTop.Visibility = Visibility.Visible;
                        break;
                }
                Margin = bigItemMode;
                loadBigItemModeStoryboard = (Storyboard)Resources["LoadBigItemMode"];
                // Cloned so the Completed handler attaches to a private copy rather than the
                // shared resource, so handlers do not pile up on the resource across tiles and
                // loads.
                loadBigItemModeStoryboard = loadBigItemModeStoryboard.Clone();
                loadBigItemModeStoryboard.Completed += board_Completed;
                BeginStoryboard(loadBigItemModeStoryboard);
            }
            else
            {
                this.image.Width = AppInfo.SmallItemWidth;
                this.image.ScaleDelete = AppInfo.ScaleDelete;
                this.displayNameLabel.Visibility = Visibility.Collapsed;
                Margin = smallItemMode;
                Storyboard loadSmallItemModeStoryboard = (Storyboard)Resources["LoadSmallItemMode"];
                loadSmallItemModeStoryboard = loadSmallItemModeStoryboard.Clone();
                loadSmallItemModeStoryboard.Completed += board_Completed;
                BeginStoryboard(loadSmallItemModeStoryboard);
            }
        }

        private void board_Completed(object sender, EventArgs e)
        {
            // Built in code so the target angle can come from the attachment. The path resolves to
            // RenderTransform.Children[2].Angle on mainRoot, so the third child of that
            // TransformGroup must be a RotateTransform. It eases there over one second with a
            // cubic curve.
            Storyboard storyRotateTransform = new Storyboard();
            DependencyProperty[] propertyChain = new DependencyProperty[]
				{
					UIElement.RenderTransformProperty,
					TransformGroup.ChildrenProperty,
					RotateTransform.AngleProperty
				};

            DoubleAnimationUsingKeyFrames rotateAnimation = new DoubleAnimationUsingKeyFrames();
            PropertyPath rotatePath = new PropertyPath("(0).(1)[2].(2)",
                propertyChain);

            Storyboard.SetTargetProperty(rotateAnimation, rotatePath);
            Storyboard.SetTargetName(rotateAnimation, "mainRoot");

            EasingDoubleKeyFrame easeRotate =
                new EasingDoubleKeyFrame(this.angle,
                    KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1))
                );
            easeRotate.EasingFunction = new CubicEase();
            rotateAnimation.KeyFrames.Add(easeRotate);

            storyRotateTransform.Children.Add(rotateAnimation);
            this.BeginStoryboard(storyRotateTransform);
        }

        void control_MouseLeave(object sender, MouseEventArgs e)
        {
            // IsEnabled on the delete button gates both hover controls; when it is disabled their
            // visibility is left unchanged.
            if (this.deleteImageButton.IsEnabled)
            {
                this.deleteImageButton.Visibility = Visibility.Hidden;
                this.previewImageGrid.Visibility = Visibility.Hidden;
            }
        }

        void control_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.deleteImageButton.IsEnabled)
            {
                this.deleteImageButton.Visibility = Visibility.Visible;
                this.previewImageGrid.Visibility = Visibility.Visible;
            }
        }

        private void deleteImage_Click(object sender, EventArgs e)
        {
            // Reads the attachment from the button's DataContext, replacing the one stored at
            // load.
            FrameworkElement content = sender as FrameworkElement;
            this.image = (ImageAttachment)content.DataContext;
            this.deleteImage();
        }

        /// <summary>
        /// Public, so it can be called from outside the tile. Invoke runs the animation on the
        /// dispatcher thread and waits. A tile whose image is still null does nothing.
        /// </summary>
        public void deleteImage()
        {
            if (this.image != null)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        Storyboard deleteItemStoryboard = (Storyboard)Resources["DeleteItem"];
                        deleteItemStoryboard = deleteItemStoryboard.Clone();
                        deleteItemStoryboard.Completed += story_Completed;
                        BeginStoryboard(deleteItemStoryboard);
                    }));
            }
        }

        private void story_Completed(object sender, EventArgs e)
        {
            if (this.image != null)
            {
                // Passes true to DeleteFromListBox only when the current wizard page is
                // MailPreview. The main window's visibility update runs after the removal.
                if (AppInfo.Wizard.CurrentPage is MailPreview)
                {
                    listManager.DeleteFromListBox(this.image, true);
                }
                else
                {
                    listManager.DeleteFromListBox(this.image, false);
                }
                AppInfo.MainWindow.VisibilityUpdate();
            }
        }
    }
}
