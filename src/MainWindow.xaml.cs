/*
 * Starts the WaitStoryboard animation when the window is built. On first activation it creates the
 * FritzViewModel as DataContext and starts its polling.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PS.FritzBox.NetworkMonitor
{
/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            System.Windows.Media.Animation.Storyboard storyboard = FindResource("WaitStoryboard") as System.Windows.Media.Animation.Storyboard;  
            // Begin the storyboard when the window is created
            storyboard.Begin();
        }
        protected override void OnActivated(EventArgs e)
        {
            // OnActivated runs whenever the window gains focus. The null check creates and starts
            // the view model only once.
            if (this.DataContext == null)
            {
                this.DataContext = new FritzViewModel();
                (this.DataContext as FritzViewModel).BeginWork();
            }
            base.OnActivated(e);
        }
    }
}
