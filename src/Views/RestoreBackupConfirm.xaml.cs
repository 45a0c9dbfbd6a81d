/*
 * Shows a summary of one line's restore choice before moving on. The RestoreInfo passed to the
 * constructor is kept and never replaced. NomeLinha reads the line from it, and the image is
 * chosen from its Type. Both buttons only move the shared ViewModel back or forward.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Installer.Model;
using Installer.ViewModels;

namespace Installer.Views
{
    public partial class RestoreBackupConfirm : UserControl
    {
        public RestoreInfo Info { get; private set; }
        public string NomeLinha
        {
            get => Info.LinhaSistema;
        }
        public BitmapImage ImageRestoreType { get; set; }

        public RestoreBackupConfirm(RestoreInfo info)
        {
            InitializeComponent();

            Info = info;

            ImageRestoreType = new BitmapImage();
            ImageRestoreType.BeginInit();
            // Any Type other than CLOUD gets the local backup image.
            if(Info.Type == RestoreType.CLOUD)
                ImageRestoreType.UriSource = new Uri("/Installer;component/Assets/img/cloud_backup.png", UriKind.Relative);
            else
                ImageRestoreType.UriSource = new Uri("/Installer;component/Assets/img/local_backup.png", UriKind.Relative);
            ImageRestoreType.EndInit();
        }

        private void btnVoltar_Click(object sender, RoutedEventArgs e)
        {
            ViewModel vM = (ViewModel)DataContext;
            vM.BackView();
        }

        private void btnAvancar_Click(object sender, RoutedEventArgs e)
        {
            ViewModel vM = (ViewModel)DataContext;
            vM.NextView();
        }
    }
}
