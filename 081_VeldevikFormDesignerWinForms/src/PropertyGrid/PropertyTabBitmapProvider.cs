/*
 * Loads a property tab's icon once, on first request. It reads the embedded resource named after
 * the tab type, for example "PropertiesTab.bmp", from that type's assembly.
 */
using System;
using System.Drawing;

namespace Veldevik.FormDesigner.WinForms.PropertyGrid
{
    class PropertyTabBitmapProvider
    {
        readonly Type tabType;

        /// <summary>
        /// Becomes true only after a successful load.
        /// </summary>
        bool checkedBmp;

        Bitmap bitmap;

        public PropertyTabBitmapProvider(Type tabType)
        {
            this.tabType = tabType;
        }

        public Bitmap Bitmap
        {
            get
            {
                // If loading fails, the error image is returned and nothing is cached, so every
                // later access tries loading again.
                if (!checkedBmp && bitmap == null)
                {
                    var name = tabType.Name + @".bmp";
                    try
                    {
                        bitmap = new Bitmap(tabType, name);
                    }
                    catch (Exception)
                    {
                        return Properties.Resources.Error;
                    }
                    checkedBmp = true;
                }

                return bitmap;
            }
        }
    }
}
