using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace PelvaVia.Classi
{
    /// <summary>
    /// Holds bitmaps read from the project resources and graphics paths in public static fields, so
    /// any code can read or replace them without creating an instance.
    /// </summary>
    public class VELMERIXButtons
    {
        /// <summary>
        /// Static initializers run once, before the class is first used, so each field keeps the
        /// Bitmap it got then and every caller shares that same object; disposing it affects all
        /// users.
        /// </summary>
        public static Bitmap bmpBottone = Properties.Resources.Bmp_Bottone;
        public static Bitmap bmpBottoneLite = Properties.Resources.Bmp_BottoneLite;
        public static Bitmap bmpBtnSmall = Properties.Resources.Bmp_BtnSmall;
        public static Bitmap bmpBtnSmallLite = Properties.Resources.Bmp_BtnSmallLite;
        public static Bitmap bmpLogo = Properties.Resources.Bmp_Logo;
        public static Bitmap bmpMinimize = Properties.Resources.Bmp_Minimize;
        public static Bitmap bmpOk = Properties.Resources.Bmp_Ok;
        public static Bitmap bmpSfondo = Properties.Resources.Bmp_Sfondo;
        public static Bitmap bmpTitolo = Properties.Resources.Bmp_Titolo;
        public static Bitmap bmpToTray = Properties.Resources.Bmp_ToTray;
        public static Bitmap bmpX = Properties.Resources.Bmp_X;
        public static Bitmap bmpSfondo_FormBase = Properties.Resources.Bmp_Sfondo_FormBase;
        public static Bitmap bmpSfondo_FormLungo = Properties.Resources.Bmp_Sfondo_FormLungo;
        /// <summary>
        /// These three resource names lack the Bmp_ prefix that the fields above use.
        /// </summary>
        public static Bitmap bmpPro = Properties.Resources.Pro;
        public static Bitmap bmpStandard = Properties.Resources.Standard;
        public static Bitmap bmpNoProfit = Properties.Resources.NoProfit;

        /// <summary>
        /// Declared without initializers, so each path is null until some code assigns it.
        /// </summary>
        public static GraphicsPath PathBottone;
        public static GraphicsPath PathBottoneLite;
        public static GraphicsPath PathBtnSmall;
        public static GraphicsPath PathBtnSmallLite;
        public static GraphicsPath PathSfondoBase;
        public static GraphicsPath PathSfondoLungo;
    }
}
