/*
 * Lazily loads the icon for a property tab type from a bitmap resource named after the type, for
 * example "EventsTab.bmp" for EventsTab, found through the Bitmap(Type, string) constructor. A
 * successful load is cached. If loading throws, the designer's error image is returned, nothing is
 * cached, and the next read tries the resource again.
 */
using System;
using System.Drawing;
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms.PropertyGrid
{
    internal class PropertyTabBitmapProvider
    {
        private readonly Type tabType;
        /// <summary>
        /// Set only after a successful load; a failed load leaves it false, so the load is retried.
        /// </summary>
        private bool checkedBmp;
        private Bitmap? bitmap;

        public PropertyTabBitmapProvider(Type tabType)
        {
            this.tabType = tabType;
        }

        public Bitmap? Bitmap
        {
            get
            {
                if(!checkedBmp && bitmap is null)
                {
                    var type = tabType;
                    string bmpResourceName = string.Empty;
                    bmpResourceName = ".bmp";
                    string resourceName = type.Name + bmpResourceName;
                    try
                    {
                        bitmap = new Bitmap(type, resourceName);
                    }
                    catch(Exception)
                    {
                        // Returns early, so neither bitmap nor checkedBmp changes on failure.
                        return KnownDesignerImages.Error as Bitmap;
                    }

                    checkedBmp = true;
                }

                return bitmap;
            }
        }
    }
}
