namespace PelvaVia.Properties {
    using System.Drawing;
    using System.IO;
    using System.Reflection;


    /// <summary>
    /// The images of the program, embedded from the Resources folder (see PelvaViaClassi.csproj)
    /// instead of a .resx, which the SDK build can only read with System.Resources.Extensions.
    /// Public because VELMERIX uses X and BtnRosso1 too. As with a designer class, every read
    /// gives a new instance.
    /// </summary>
    public class Resources {

        #region Private

        private static Stream LeggiRisorsa(string nome) {
            return typeof(Resources).Assembly.GetManifestResourceStream("PelvaVia.Resources." + nome);
        }

        // The stream is not disposed: GDI+ reads a bitmap's pixels from its stream for as long as
        // the bitmap lives, and Bmp_LogoMini keeps its BMP format this way when saved again.
        private static Bitmap CaricaBitmap(string nome) {
            return new Bitmap(LeggiRisorsa(nome));
        }

        #endregion

        internal Resources() {
        }

        public static Bitmap Bmp_Bottone {
            get { return CaricaBitmap("Bmp_Bottone.png"); }
        }

        public static Bitmap Bmp_BottoneLite {
            get { return CaricaBitmap("Bmp_BottoneLite.png"); }
        }

        public static Bitmap Bmp_BtnSmall {
            get { return CaricaBitmap("Bmp_BtnSmall.png"); }
        }

        public static Bitmap Bmp_BtnSmallLite {
            get { return CaricaBitmap("Bmp_BtnSmallLite.png"); }
        }

        public static Bitmap Bmp_Logo {
            get { return CaricaBitmap("Bmp_Logo.png"); }
        }

        /// <summary>
        /// Carrier of the codes that BMPCrypt writes one bit per pixel: 32x32 pixels hold 128
        /// characters, and BMP keeps the low bits that a lossy format would lose.
        /// </summary>
        public static Bitmap Bmp_LogoMini {
            get { return CaricaBitmap("Bmp_LogoMini.bmp"); }
        }

        public static Bitmap Bmp_Minimize {
            get { return CaricaBitmap("Bmp_Minimize.png"); }
        }

        public static Bitmap Bmp_Ok {
            get { return CaricaBitmap("Bmp_Ok.png"); }
        }

        public static Bitmap Bmp_Sfondo {
            get { return CaricaBitmap("Bmp_Sfondo.png"); }
        }

        public static Bitmap Bmp_Sfondo_FormBase {
            get { return CaricaBitmap("Bmp_Sfondo_FormBase.png"); }
        }

        public static Bitmap Bmp_Sfondo_FormLungo {
            get { return CaricaBitmap("Bmp_Sfondo_FormLungo.png"); }
        }

        public static Bitmap Bmp_Titolo {
            get { return CaricaBitmap("Bmp_Titolo.png"); }
        }

        public static Bitmap Bmp_ToTray {
            get { return CaricaBitmap("Bmp_ToTray.png"); }
        }

        public static Bitmap Bmp_X {
            get { return CaricaBitmap("Bmp_X.png"); }
        }

        public static Bitmap X {
            get { return CaricaBitmap("X.png"); }
        }

        public static Bitmap Pro {
            get { return CaricaBitmap("Pro.png"); }
        }

        public static Bitmap Standard {
            get { return CaricaBitmap("Standard.png"); }
        }

        public static Bitmap NoProfit {
            get { return CaricaBitmap("NoProfit.png"); }
        }

        public static Icon BtnRosso1 {
            get {
                using (Stream stream = LeggiRisorsa("BtnRosso1.ico")) {
                    return new Icon(stream);
                }
            }
        }
    }
}
