/*
 * Converts a managed image into the 16x16 picture and mask that a command-bar button takes.
 * PrepareImage copies the top-left 16x16 pixels and turns mostly transparent ones into a fixed
 * menu grey. PrepareMask marks the same area white or black by alpha. SetControlPicture wraps both
 * as OLE pictures through an AxHost subclass.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.VisualStudio.CommandBars;
using ZalriLio.Shared.Utils.Logging;

namespace ZalriLio.SharedSSMS.Commands
{
    internal static class IconUtils
    {
        /// <summary>
        /// Written wherever a source pixel is too transparent, because the 24-bit target has no
        /// alpha channel.
        /// </summary>
        private static readonly Color s_VSMenucolor = Color.FromArgb(236, 233, 216);

        private static Bitmap PrepareImage(Image image, Color vsGrey)
        {
            var bitmap = new Bitmap(image);
            var image16 = new Bitmap(16, 16, PixelFormat.Format24bppRgb);

            for (int i = 0; i < image16.Width; i++)
            {
                for (int j = 0; j < image16.Height; j++)
                {
                    Color newColor;
                    // Sources smaller than 16x16 are padded: positions outside them count as
                    // transparent and so become grey.
                    if (i < bitmap.Width && j < bitmap.Height)
                        newColor = bitmap.GetPixel(i, j);
                    else
                        newColor = Color.Transparent;

                    // Example: a pixel with alpha 200 keeps its colour, and one with alpha 128 or
                    // less becomes vsGrey.
                    if (newColor.A > 128)
                        image16.SetPixel(i, j, newColor);
                    else
                        image16.SetPixel(i, j, vsGrey);
                }
            }
            bitmap.Dispose();
            return image16;
        }

        /// <summary>
        /// Covers the same top-left 16x16 area as PrepareImage. Pixels not covered by a smaller
        /// source stay zero, which is black, meaning shown.
        /// </summary>
        private static Bitmap PrepareMask(Image image)
        {
            var mask32 = new Bitmap(image);
            var mask16 = new Bitmap(16, 16, PixelFormat.Format24bppRgb);

            for (int i = 0; i < Math.Min(image.Width, mask16.Width); i++)
            {
                for (int j = 0; j < Math.Min(image.Height, mask16.Height); j++)
                {
                    Color maskColor = mask32.GetPixel(i, j);
                    // Alpha below 128 gives white; any other alpha gives black.
                    Color newColor = maskColor.A < 128 ? Color.White : Color.Black;
                    mask16.SetPixel(i, j, newColor);
                }
            }
            mask32.Dispose();
            return mask16;
        }

        public static void SetControlPicture(CommandBarButton button, Image image)
        {
            Bitmap image16 = PrepareImage(image, s_VSMenucolor);
            Bitmap mask16 = PrepareMask(image);

            // The picture is assigned before the mask, so a failing mask assignment still leaves
            // the image on the button.
            button.Picture = CreatePictureDisp(image16);
            image16.Dispose();
            try
            {
                // Errors from setting the mask are swallowed, leaving the button with its picture
                // and no new mask.
                button.Mask = CreatePictureDisp(mask16);
            }
            catch (Exception)
            {
            }
            mask16.Dispose();
        }

        private static stdole.StdPicture CreatePictureDisp(Image image)
        {
            // The cast throws InvalidCastException if the returned object is not a StdPicture.
            return (stdole.StdPicture) ImageConverter.GetIPictureDispFromImage(image);
        }

        private class ImageConverter : System.Windows.Forms.AxHost
        {
            /// <summary>
            /// AxHost has no parameterless constructor, so a class id string is passed; the code
            /// here uses only the static helper and never creates an instance.
            /// </summary>
            internal ImageConverter() : base("52D64AAC-29C1-CAC8-BB3A-115F0D3D77CB")
            {
            }

            public static stdole.IPictureDisp GetIPictureDispFromImage(Image image)
            {
                // GetIPictureDispFromPicture is a protected static member of AxHost, reachable
                // only from a subclass, which is why this nested class exists.
                return (stdole.IPictureDisp) GetIPictureDispFromPicture(image);
            }
        }
    }
}
