/*
 * Provides one shared SVG image per debugger icon, created on first read from the matching URL in
 * KnownDebugSvgUrls and cached in a static field. Setting a property replaces the cached image.
 * Setting it to null makes the next read create a fresh image from the current URL. Because a URL
 * is read only when its image is created, a URL change affects only images not yet read or since
 * reset.
 */
using Veldevik.Drawing;

namespace Veldevik.Scripter.Debugger.UI.MitaVo
{
    public class KnownDebugSvgImages
    {
        /// <summary>
        /// There is one backing field per property below; null means the image has not been created
        /// yet or was reset through the setter.
        /// </summary>
        private static SvgImage? imgStartDebug;
        private static SvgImage? imgCompile;
        private static SvgImage? imgStartNoDebug;
        private static SvgImage? imgBreakAll;
        private static SvgImage? imgRestart;
        private static SvgImage? imgStepIn;
        private static SvgImage? imgStepOut;
        private static SvgImage? imgStepOver;
        private static SvgImage? imgStop;
        private static SvgImage? imgEvaluate;
        private static SvgImage? imgEvaluating;
        private static SvgImage? imgFieldPrivate;
        private static SvgImage? imgFieldInternal;
        private static SvgImage? imgFieldProtected;
        private static SvgImage? imgFieldPublic;
        private static SvgImage? imgPropertyPrivate;
        private static SvgImage? imgPropertyInternal;
        private static SvgImage? imgPropertyProtected;
        private static SvgImage? imgPropertyPublic;
        private static SvgImage? imgStaticMembers;
        
        /// <summary>
        /// Script debugger
        /// </summary>
        public static SvgImage ImgStartDebug
        {
            // The ??= assignment creates a MonoSvgImage only when the field is null and stores it,
            // so later reads return that same instance.
            get => imgStartDebug ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImageStartDebug);
            // Assigning an image makes every later read return it; assigning null restores lazy
            // creation from the URL.
            set => imgStartDebug = value;
        }
        

        /// <summary>
        /// Script debugger
        /// </summary>
        public static SvgImage ImgCompile
        {
            get => imgCompile ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImageCompile);
            set => imgCompile = value;
        }
        

        /// <summary>
        /// Script debugger
        /// </summary>
        public static SvgImage ImgStartNoDebug
        {
            get => imgStartNoDebug ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImageStartNoDebug);
            set => imgStartNoDebug = value;
        }
        

        /// <summary>
        /// Script debugger
        /// </summary>
        public static SvgImage ImgBreakAll
        {
            get => imgBreakAll ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImageBreakAll);
            set => imgBreakAll = value;
        }
        

        /// <summary>
        /// Script debugger
        /// </summary>
        public static SvgImage ImgRestart
        {
            get => imgRestart ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImageRestart);
            set => imgRestart = value;
        }
        

        /// <summary>
        /// Script debugger
        /// </summary>
        public static SvgImage ImgStepIn
        {
            // This image is built from UrlImageStepInto, the URL property that uses the
            // "debug-step-in" resource name.
            get => imgStepIn ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImageStepInto);
            set => imgStepIn = value;
        }
        

        /// <summary>
        /// Script debugger
        /// </summary>
        public static SvgImage ImgStepOut
        {
            get => imgStepOut ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImageStepOut);
            set => imgStepOut = value;
        }
        

        /// <summary>
        /// Script debugger
        /// </summary>
        public static SvgImage ImgStepOver
        {
            get => imgStepOver ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImageStepOver);
            set => imgStepOver = value;
        }
        
        /// <summary>
        /// Script debugger
        /// </summary>
        public static SvgImage ImgStop
        {
            get => imgStop ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImageStop); 
            set => imgStop = value;
        }
        
        public static SvgImage ImgEvaluate
        {
            // This image and the member images below have no summary but follow the same lazy
            // pattern as those above.
            get => imgEvaluate ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImageEvaluate); 
            set => imgEvaluate = value;
        }
        
        /// <summary>
        /// Script debugger
        /// </summary>
        public static SvgImage ImgEvaluating
        {
            get => imgEvaluating ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImageEvaluating); 
            set => imgEvaluating = value;
        }
        
        public static SvgImage ImgFieldInternal
        {
            // Each field and property image below maps to the KnownDebugSvgUrls property with the
            // same suffix; for example, ImgFieldInternal uses UrlImageFieldInternal.
            get => imgFieldInternal ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImageFieldInternal); 
            set => imgFieldInternal = value;
        }
        
        public static SvgImage ImgFieldPrivate
        {
            get => imgFieldPrivate ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImageFieldPrivate); 
            set => imgFieldPrivate = value;
        }
        
        public static SvgImage ImgFieldProtected
        {
            get => imgFieldProtected ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImageFieldProtected); 
            set => imgFieldProtected = value;
        }
        
        public static SvgImage ImgFieldPublic
        {
            get => imgFieldPublic ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImageFieldPublic); 
            set => imgFieldPublic = value;
        }
        
        public static SvgImage ImgPropertyInternal
        {
            get => imgPropertyInternal ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImagePropertyInternal); 
            set => imgPropertyInternal = value;
        }
        
        public static SvgImage ImgPropertyPrivate
        {
            get => imgPropertyPrivate ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImagePropertyPrivate); 
            set => imgPropertyPrivate = value;
        }
        
        public static SvgImage ImgPropertyProtected
        {
            get => imgPropertyProtected ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImagePropertyProtected); 
            set => imgPropertyProtected = value;
        }
        
        public static SvgImage ImgPropertyPublic
        {
            get => imgPropertyPublic ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImagePropertyPublic); 
            set => imgPropertyPublic = value;
        }
        
        public static SvgImage ImgStaticMembers
        {
            // Like the others, this image is created from its URL at first read, not when the
            // class is loaded.
            get => imgStaticMembers ??= new MonoSvgImage(KnownDebugSvgUrls.UrlImageStaticMembers); 
            set => imgStaticMembers = value;
        }
    }
}
