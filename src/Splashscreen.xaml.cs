/*
 * WPF splash window whose code-behind only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Data.OleDb;
using System.IO.Ports;
using System.Windows;
using System.Management;
using System.Security;
using QuateFen.Model;
using QuateFen.Helper;
using QuateFen.Model.Helper;

namespace QuateFen
{
    public partial class SplashScreen : Window
    {
        #region Construct
        public SplashScreen()
        {
            InitializeComponent();
        }
        #endregion Construct
    }
}
