using System;
using System.Text;
using System.Drawing;

namespace SteganografiaBMP
{
    public class BMPCrypt
    {
        private Bitmap bmpImg;

        //carga de la imagen por ruta
        public void LoadImage(string path)
        {
            // GDI+ takes the path as it is: the callers' "\\" separators are made the system's own.
            // Read from memory, so the file stays free to be saved over.
            if (this.bmpImg != null) this.bmpImg.Dispose();
            this.bmpImg = new Bitmap(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(path.Replace('\\', System.IO.Path.DirectorySeparatorChar))));
            if ((this.bmpImg.PixelFormat & System.Drawing.Imaging.PixelFormat.Indexed) != 0)
            {
                // SetPixel cannot write a palette bitmap: the code goes on a 32-bit copy.
                Bitmap palette = this.bmpImg;
                this.bmpImg = new Bitmap(palette);
                palette.Dispose();
            }
        }//Carga una imagen por medio de ruta

        //Carga de la imagen por su clase Bitmap
        public void LoadImage(Bitmap bmp)
        {
            // Works on its own clone, so later changes do not alter the caller's bitmap.
            if (this.bmpImg != null) this.bmpImg.Dispose();
            this.bmpImg = (Bitmap)bmp.Clone();
        }//Carga una imagen por medio de su clase Bitmap

        //Metodo que cifra un texto en la imagen
        public void CryptCode(String code)
        {
            // Needs one pixel per bit; a message of 10 characters needs at least 80 pixels. If
            // there are too few, nothing is written and no error is raised.
            if ((this.bmpImg.Width * this.bmpImg.Height) >= (code.Length * 8))
            {
                int x = 0;
                int y = 0;
                for (int i = 0; i < code.Length; i++)
                {
                    // Each character becomes one Windows-1252 byte, so 8 pixels carry one
                    // character, least significant bit first.
                    int ascCode = Asc((code.Substring(i, 1)));
                    for (int j = 0; j < 8; j++)
                    {
                        int op = 255 - Convert.ToInt32(Math.Pow(2, j));

                        // op clears only bit j, so ~op keeps just bit j of the code; val is
                        // nonzero exactly when that bit is set. Example: j=3 gives op=247, and
                        // ascCode 72 (01001000) yields val=8.
                        int val = (ascCode & ~op);

                        Color pixel = this.bmpImg.GetPixel(x, y);
                        if (val > 0)
                        {
                            // Only the lowest bit of the packed ARGB value changes, which is the
                            // low bit of the blue channel; alpha, red and green stay as read.
                            pixel = Color.FromArgb(pixel.ToArgb() | 1);
                        }
                        else
                        {
                            pixel = Color.FromArgb(pixel.ToArgb() & ~1);
                        }

                        this.bmpImg.SetPixel(x, y, pixel);


                        x++;
                        // Pixels are visited in rows, left to right, then top to bottom, the same
                        // walk the reader uses.
                        if (x == this.bmpImg.Width)
                        {
                            x = 0;
                            y++;
                        }
                    }
                }//Prepara el mensaje a enviar
            }//Si el tamano de la imagen es suficiente cifra
        }//Metodo que cifra un texto en la imagen

        //Metodo que descifra el codigo de la imagen
        public String DeCryptCode(int leng)
        {
            String output = "";
            // When the picture is too small for leng characters, an empty string comes back.
            if ((this.bmpImg.Width * this.bmpImg.Height) >= (leng * 8))
            {
                int x = 0;
                int y = 0;
                for (int i = 0; i < leng; i++)
                {
                    int ascCode = 0;
                    for (int j = 0; j < 8; j++)
                    {
                        Color pixel = this.bmpImg.GetPixel(x, y);

                        // Rebuilds the byte in the same order it was written, bit j from the j-th
                        // pixel of the group. Example: low bits 0,0,0,1,0,0,1,0 give 8+64=72.
                        ascCode += Convert.ToInt32(Math.Pow(2, j)) * (pixel.ToArgb() & 1);

                        x++;
                        if (x == this.bmpImg.Width)
                        {
                            x = 0;
                            y++;
                        }
                    }

                    output += Chr(ascCode);
                }
            }
            return output;
        }//Metodo que descifra el mensaje recibido

        //Metodo para guardar la imagen por medio de otra ruta
        public void SaveImage(String path)
        {
            // The low bits only survive if the format chosen for saving does not compress them
            // away.
            this.bmpImg.Save(path.Replace('\\', System.IO.Path.DirectorySeparatorChar));
        }//Guarda la imagen en otra ruta

        //Metodo para liberar la memoria de la clase Bitmap
        public void Dispose()
        {
            // Nothing to free when no image was loaded, as when LoadImage failed.
            if (this.bmpImg != null) this.bmpImg.Dispose();
        }//Libera la memoria del objeto

        //Metodos internos de la clase
        #region "Privado"
        #region "Helpers"

        /// <summary>
        /// Helper function that returns the ascii code for a character.
        /// </summary>
        private static int Asc(string p_strChar)
        {
            // Throw and exception if the parameter is not
            // a single character.
            if (p_strChar.Length != 1)
            {
                throw new ArgumentOutOfRangeException("p_strChar", p_strChar, "Must be a single character.");
            }
            char[] l_chrCharArray;
            byte[] l_bytAnsiValue;
            // Initialize an array for the characters that need to be evaluated.
            l_chrCharArray = new Char[1] { Convert.ToChar(p_strChar) };

            // Convert the unicode character stored in the arrray to an ansi byte array.
            l_bytAnsiValue = System.Text.Encoding.GetEncoding(1252).GetBytes(l_chrCharArray);

            // Return the ansi code.
            return l_bytAnsiValue[0];
        }
        /// <summary>
        /// Helper function that returns the character for an ascii code. 
        /// </summary>
        private static string Chr(int p_intByte)
        {
            // if the value is invalid, throw an exception
            if (p_intByte < 0 || p_intByte > 255)
            {
                throw new ArgumentOutOfRangeException("p_intByte", p_intByte, "Must be between 0 and 255.");
            }
            byte[] l_bytAnsiValue;
            l_bytAnsiValue = new Byte[1] { (byte)p_intByte };
            return System.Text.Encoding.GetEncoding(1252).GetString(l_bytAnsiValue);

        }
        #endregion
        #endregion
    }//Clase para cifrar un fichero BMP
}
