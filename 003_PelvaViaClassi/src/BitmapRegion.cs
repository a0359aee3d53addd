/*
 * Shapes a Windows Forms control to the outline of a bitmap. The control is sized to the bitmap
 * and uses it as its background, and its Region is set from a GraphicsPath.
 * CalculateControlGraphicsPath builds that path, either as the whole bitmap rectangle or as only
 * the pixels whose color differs from the top-left pixel. The path is returned, so one computed
 * path can be passed back in to shape more controls that use the same bitmap.
 */
namespace PelvaVia.Classi
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    public class BitmapRegion
    {
        public BitmapRegion()
        {
        }

        /// <summary>
        /// Uses no transparency, so the region covers the whole bitmap rectangle.
        /// </summary>
        public static System.Drawing.Drawing2D.GraphicsPath CreateControlRegion(System.Windows.Forms.Control control, System.Drawing.Bitmap bitmap)
        {
            return CreateControlRegion(control, bitmap, false, null);
        }

        public static System.Drawing.Drawing2D.GraphicsPath CreateControlRegion(System.Windows.Forms.Control control, System.Drawing.Bitmap bitmap, Boolean trasparent)
        {
            return CreateControlRegion(control, bitmap, trasparent, null);
        }

        /// <summary>
        /// When gpath is given, it is used as it is and no pixels are scanned. With a null control
        /// or bitmap, gpath comes back untouched. Controls other than Form, Button or PictureBox
        /// are only resized and get no background or region.
        /// </summary>
        public static System.Drawing.Drawing2D.GraphicsPath CreateControlRegion(System.Windows.Forms.Control control, System.Drawing.Bitmap bitmap, Boolean trasparent, GraphicsPath gpath)
        {
            if ((control == null) || (bitmap == null))
            {
                return gpath;
            }
            control.Width = bitmap.Width;
            control.Height = bitmap.Height;

            if (control is System.Windows.Forms.Form)
            {
   
                System.Windows.Forms.Form form = (System.Windows.Forms.Form)control;
                // The region below still matches the bitmap size, so the extra 15 by 35 pixels
                // fall outside it and are not shown.
                form.Width += 15;
                form.Height += 35;
                form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;

                form.BackgroundImage = bitmap;

                if (gpath == null)
                {
                    gpath = CalculateControlGraphicsPath(bitmap, trasparent);
                }
                form.Region = new Region(gpath);
            }
            else if (control is System.Windows.Forms.Button)
            {
                System.Windows.Forms.Button button = (System.Windows.Forms.Button)control;
                button.Cursor = System.Windows.Forms.Cursors.Hand;
                button.BackgroundImage = bitmap;


                if (gpath == null)
                {
                    gpath = CalculateControlGraphicsPath(bitmap, trasparent);
                }
                button.Region = new Region(gpath);
            }
            else if (control is System.Windows.Forms.PictureBox)
            {
                System.Windows.Forms.PictureBox pbox = (System.Windows.Forms.PictureBox)control;
                pbox.BackgroundImage = bitmap;
 
                if (gpath == null)
                {
                    gpath = CalculateControlGraphicsPath(bitmap, trasparent);
                }
                pbox.Region = new Region(gpath);
            }
            return gpath;
        }

        public static System.Drawing.Drawing2D.GraphicsPath CalculateControlGraphicsPath(System.Drawing.Bitmap bitmap, Boolean trasparent)
        {
            GraphicsPath gp = new GraphicsPath();
            // The top-left pixel sets the transparent color: every pixel of exactly that color,
            // anywhere in the image, is left out of the path.
            Color colorTransparent = bitmap.GetPixel(0, 0);
            int rangeStart = 0;

            if (trasparent)
            {
                for (int i = 0; i < bitmap.Height; i++)
                {
                    rangeStart = 0;
                    // Each row is cut into runs of non-transparent pixels, and each run becomes a
                    // rectangle one pixel high. Example for the 6-pixel row T T X X T X: at j=2 a
                    // run stops at k=4 and adds (2,i,2,1); j becomes 4, the loop moves it to 5,
                    // and the next run adds (5,i,1,1).
                    for (int j = 0; j < bitmap.Width; j++)
                    {
                        if (bitmap.GetPixel(j, i) != colorTransparent)
                        {
                            rangeStart = j;
                            int k = j;
                            for (k = rangeStart; (k < bitmap.Width); k++)
                            {
                                if (bitmap.GetPixel(k, i) == colorTransparent)
                                    break;
                            }
                            gp.AddRectangle(new Rectangle(rangeStart, i, k - rangeStart, 1));
                            // Pixel k is either past the width or transparent, so skipping over it
                            // drops no opaque pixel.
                            j = k;
                        }
                    }
                }
            }
            else
            {
                gp.AddRectangle(new Rectangle(rangeStart, 0, bitmap.Width - rangeStart, bitmap.Height));
            }
            return gp;
        }
    }
}
