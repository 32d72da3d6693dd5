/*
 * Starts a rotation storyboard when the button is clicked and a handler is set, then forwards the
 * click to that handler; StopAnimation ends the animation.
 */
namespace TeltaTor.Controls {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    
    
    public partial class RefreshButton : UserControl {
        
        public System.Windows.RoutedEventHandler RefreshClick;
        
        public RefreshButton() {
            this.InitializeComponent();
        }
        
        protected void ClickButton_Click(object sender, RoutedEventArgs e) {
            // With no handler assigned, a click neither animates nor raises anything.
            if ((this.RefreshClick != null)) {
                this.RotationStoryboard.Begin();
                RefreshClick(this, e);
            }
        }
        
        public void StopAnimation() {
            this.RotationStoryboard.Stop();
        }
    }
}
