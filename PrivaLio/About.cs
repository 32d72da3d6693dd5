using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PrivaLio
{
    /// <summary>
    /// Product information of the running program and its About box, which the programs open from
    /// the "About..." item that AppendSystemMenu adds to a window's system menu (command 775).
    /// </summary>
    public static class About
    {
        /// <summary>
        /// Licence details that the report and the About box show.
        /// </summary>
        public class LicenseHelperInfo
        {
            public string productname = string.Empty;
            public string productreg = string.Empty;
            public bool bIsSupportExpire;
            public DateTime licenseSupportExpired = DateTime.MinValue;
        }

        public const int SC_ABOUT = 775;

        public static string title = string.Empty;
        public static string productCode = string.Empty;
        public static string version = string.Empty;
        public static string productVersion = string.Empty;
        public static Image iconImage;
        public static bool bShowUpdSettingsBtn;
        public static bool bShowChangeLicenseButton = true;
        public static LicenseHelperInfo licenseHelperInfo = new LicenseHelperInfo();

        private static string productStatus = string.Empty;
        private static string urlKey = string.Empty;
        private static bool techSupport;

        [DllImport("user32")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32", CharSet = CharSet.Unicode)]
        private static extern bool AppendMenu(IntPtr hMenu, int uFlags, int uIDNewItem, string lpNewItem);

        /// <summary>
        /// Title and version from the program's assembly.
        /// </summary>
        public static void SetProductInfoByAssembly()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
            title = product != null && product.Product.Length > 0 ? product.Product : assembly.GetName().Name;
            Version assemblyVersion = assembly.GetName().Version;
            version = assemblyVersion.Major + "." + assemblyVersion.Minor + "." + assemblyVersion.Build;
            productVersion = title + " v." + version;
        }

        /// <summary>
        /// The licence state the About box shows.
        /// </summary>
        public static void SetProductTypeAndStatus(LicenseHelper lh)
        {
            if (lh == null || !lh.CheckLicense())
                productStatus = "Not licensed";
            else if (lh.IsEval())
                productStatus = "Evaluation, " + lh.GetDaysLeft() + " days left";
            else
                productStatus = lh.isCommercial ? "Commercial licence" : "Licensed";
        }

        /// <summary>
        /// The product whose web pages the About box refers to.
        /// </summary>
        public static void SetUrlsDefault(string product)
        {
            urlKey = product;
        }

        public static void SetTechSupportDefault()
        {
            techSupport = true;
        }

        public static void SetCheckLicenseInfo(LicenseHelper lh)
        {
            licenseHelperInfo = new LicenseHelperInfo();
            licenseHelperInfo.productname = title;
        }

        /// <summary>
        /// Adds a separator and "About..." (command SC_ABOUT) to the window's system menu.
        /// </summary>
        public static void AppendSystemMenu(int hwnd)
        {
            IntPtr menu = GetSystemMenu(new IntPtr(hwnd), false);
            AppendMenu(menu, 0x800, 0, null);
            AppendMenu(menu, 0, SC_ABOUT, "About...");
        }

        public static void Show()
        {
            using (Form form = new Form())
            {
                form.Text = "About " + title;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MaximizeBox = form.MinimizeBox = form.ShowInTaskbar = false;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.ClientSize = new Size(360, 150);
                if (iconImage != null)
                    form.Controls.Add(new PictureBox { Image = iconImage, Location = new Point(12, 12), Size = new Size(48, 48), SizeMode = PictureBoxSizeMode.Zoom });
                string text = productVersion + Environment.NewLine + productCode + Environment.NewLine + productStatus;
                if (techSupport && urlKey.Length > 0)
                    text += Environment.NewLine + "Support: " + urlKey;
                form.Controls.Add(new Label { Text = text, Location = new Point(72, 12), Size = new Size(276, 90) });
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(273, 115) };
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                Trace.WriteLine("About: " + text.Replace(Environment.NewLine, "; "));
                form.ShowDialog();
            }
        }
    }
}
