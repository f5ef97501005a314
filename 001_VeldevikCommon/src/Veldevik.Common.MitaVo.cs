/*
 * Two groups of drawing support live here. PainterResources is an abstract, lazily filled cache
 * that turns key values into brushes, pens, fonts with colors, embedded images and image strips. A
 * subclass supplies only descriptions, and the objects built from them are kept until Dispose.
 * Each public getter looks in its dictionary through GetResource and, on a miss, calls the
 * matching Create method, which asks the subclass for a description and builds the object. Images
 * and image lists pass through a second layer that wraps separate normal and high-DPI caches.
 * PlatformUtils is a static set of adapters that map caret, cursor, scroll bar, colour and DPI
 * calls onto UI.AbstractControl.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Veldevik.Common
{
	/// <summary>
	/// The five type parameters are the keys callers use for each resource kind. Objects returned
	/// by the getters stay owned by this instance, because Dispose disposes every cached value.
	/// </summary>
	public abstract class PainterResources<TBrushType, TPenType, TImageType, TImageListType, TTextStyleType> : IDisposable
	{
		/// <summary>
		/// Empty base whose type argument ties a description to the key type it describes.
		/// </summary>
		public abstract class ResourceDescription<TType>
		{
		}

		/// <summary>
		/// ResourceName is a base name without DPI suffix or extension; GetImageResourceName
		/// appends both before the manifest lookup.
		/// </summary>
		public class EmbeddedResourceDescription<TType> : ResourceDescription<TType>
		{
			public EmbeddedResourceDescription(Assembly assembly, string resourceName)
			{
				Assembly = assembly;
				ResourceName = resourceName;
			}

			public Assembly Assembly { get; private set; }
			public string ResourceName { get; private set; }
		}

		public class ImageDescription : EmbeddedResourceDescription<TImageType>
		{
			public ImageDescription(Assembly assembly, string resourceName) : base(assembly, resourceName)
			{
			}
		}

		public class ImageListDescription : EmbeddedResourceDescription<TImageListType>
		{
			public ImageListDescription(Assembly assembly, string resourceName) : base(assembly, resourceName)
			{
			}
		}

		public abstract class BrushDescription : ResourceDescription<TBrushType>
		{
		}

		public class TextStyleDescription : ResourceDescription<TTextStyleType>
		{
			/// <summary>
			/// Family, size and style together form the key of the shared font cache, so styles
			/// that differ only in ForeColor reuse one Font.
			/// </summary>
			public TextStyleDescription(Drawing.FontFamily familyName, double emSize, Drawing.FontStyle style, Drawing.Color foreColor)
			{
				FamilyName = familyName;
				EmSize = emSize;
				Style = style;
				ForeColor = foreColor;
			}

			public Drawing.FontFamily FamilyName { get; private set; }

			public double EmSize { get; private set; }

			public Drawing.FontStyle Style { get; private set; }
			
			public Drawing.Color ForeColor { get; private set; }
		}

		public class SolidBrushDescription : BrushDescription
		{
			public SolidBrushDescription(Drawing.Color color)
			{
				Color = color;
			}

			public Drawing.Color Color { get; private set; }
		}

		public abstract class PenDescription : ResourceDescription<TPenType>
		{
			/// <summary>
			/// Width is unscaled; GetPen passes it through DisplayScaling.AutoScale when the pen is
			/// first built.
			/// </summary>
			protected PenDescription(int width)
			{
				Width = width;
			}

			public int Width { get; private set; }
		}

		public class SolidPenDescription : PenDescription
		{
			public SolidPenDescription(Drawing.Color color, int width) : base(width)
			{
				Color = color;
			}

			public Drawing.Color Color { get; private set; }
		}

		/// <summary>
		/// Font comes from the shared fonts cache and may be shared by several TextStyle instances;
		/// it is released by the owner's Dispose, not here.
		/// </summary>
		public sealed class TextStyle
		{
			public TextStyle(Drawing.Font font, Drawing.Color foreColor)
			{
				Font = font;
				ForeColor = foreColor;
			}

			public Drawing.Font Font { get; private set; }
			public Drawing.Color ForeColor { get; private set; }
		}

		public Drawing.Brush GetBrush(TBrushType type)
		{
			return GetResource(brushes, type, CreateBrush);
		}

		public Drawing.Pen GetPen(TPenType type)
		{
			// The width is scaled once, on first creation; later calls return the cached pen
			// without scaling it again.
			return GetResource(pens, type, x => CreatePen(x, DisplayScaling.AutoScale));
		}

		public TextStyle GetTextStyle(TTextStyleType type)
		{
			return GetResource(textStyles, type, CreateTextStyle);
		}

		/// <summary>
		/// scaledImages holds one DisplayScaledImage per key, built with two deferred loaders. Each
		/// loader goes through its own cache (images or imagesHighDpi), so each variant is created
		/// at most once. A null Image turns into InvalidOperationException.
		/// </summary>
		public Drawing.Image GetImage(TImageType type)
		{
			return GetResource(
				scaledImages,
				type,
				t => new DisplayScaledImage(
					() => GetResource(images, t, x => CreateImage(x, false)),
					() => GetResource(imagesHighDpi, t, x => CreateImage(x, true)))).Image ?? throw new InvalidOperationException();
		}

		/// <summary>
		/// Mirrors GetImage: the wrapper gets deferred loaders backed by imageLists and
		/// imageListsHighDpi, and ImagesNotScaled is returned, or InvalidOperationException if it
		/// is null.
		/// </summary>
		public AlphaImageList GetImageList(TImageListType type)
		{
			return GetResource(scaledImageLists, type,
				t => new DisplayScaledAlphaImages(
					() => GetResource(imageLists, t, x => CreateImageList(x, false)),
					() => GetResource(imageListsHighDpi, t, x => CreateImageList(x, true)))).ImagesNotScaled ?? throw new InvalidOperationException();
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Each description getter may return null for an unknown key; the matching Create method
		/// then throws with the key in the message.
		/// </summary>
		protected abstract BrushDescription GetBrushDescription(TBrushType type);

		protected abstract PenDescription GetPenDescription(TPenType type);

		protected abstract ImageDescription GetImageDescription(TImageType type);

		protected abstract ImageListDescription GetImageListDescription(TImageListType type);

		protected abstract TextStyleDescription GetTextStyleDescription(TTextStyleType type);

		protected static SolidBrushDescription MakeSolidBrush(Drawing.Color color)
		{
			return new SolidBrushDescription(color);
		}

		protected static TextStyleDescription MakeTextStyle(Drawing.Font prototype, Drawing.Color foreColor)
		{
			return new TextStyleDescription(prototype.FontFamily, prototype.Size, prototype.Style, foreColor);
		}

		/// <summary>
		/// The int overloads convert a packed RGB value through ColorHelper.FromRgb and then defer
		/// to the Color overloads.
		/// </summary>
		protected static TextStyleDescription MakeTextStyle(Drawing.Font prototype, int foreColorRgb)
		{
			return MakeTextStyle(prototype, ColorHelper.FromRgb(foreColorRgb));
		}

		protected static SolidBrushDescription MakeSolidBrush(int colorRgb)
		{
			return MakeSolidBrush(ColorHelper.FromRgb(colorRgb));
		}

		protected static SolidPenDescription MakeSolidPen(Drawing.Color color, int width)
		{
			return new SolidPenDescription(color, width);
		}

		protected static SolidPenDescription MakeSolidPen(int colorRgb, int width)
		{
			return MakeSolidPen(ColorHelper.FromRgb(colorRgb), width);
		}

		/// <summary>
		/// Each side is scaled on its own, so a Thickness of 1,2,1,2 becomes 1.5,3,1.5,3 at a 1.5
		/// factor.
		/// </summary>
		protected static UI.Thickness AutoScale(UI.Thickness value)
		{
			return new UI.Thickness(
				AutoScale(value.Left),
				AutoScale(value.Top),
				AutoScale(value.Right),
				AutoScale(value.Bottom));
		}

		protected static double AutoScale(double value)
		{
			return DisplayScaling.AutoScale(value);
		}

		/// <summary>
		/// GetImageResourceName combines these two values with the base name.
		/// </summary>
		protected virtual string ImageResourceNameHighDpiSuffix => "_HighDpi";

		protected virtual string ImageResourceFileExtension => ".png";

		/// <summary>
		/// Every resource dictionary is disposed and then cleared, so a second Dispose finds
		/// nothing to release, and a later getter call builds fresh objects. textStyles is not
		/// disposed because TextStyle holds no resource of its own; its fonts are released through
		/// the fonts dictionary.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposeDictionary(brushes);
				DisposeDictionary(pens);
				DisposeDictionary(scaledImages);
				DisposeDictionary(images);
				DisposeDictionary(imagesHighDpi);
				DisposeDictionary(scaledImageLists);
				DisposeDictionary(imageLists);
				DisposeDictionary(imageListsHighDpi);
				DisposeDictionary(fonts);
			}
		}

		/// <summary>
		/// Only SolidBrushDescription is handled; any other BrushDescription subclass ends in a
		/// plain Exception.
		/// </summary>
		protected virtual Drawing.Brush CreateBrush(TBrushType type)
		{
			var description = GetBrushDescription(type);
			if (description == null)
				throw new Exception("Couldn't find brush description for type:" + type);

			if (description is SolidBrushDescription)
			{
				var solidDescription = (SolidBrushDescription)description;
				return new Drawing.SolidBrush(solidDescription.Color);
			}

			throw new Exception();
		}

		protected virtual TextStyle CreateTextStyle(TTextStyleType type)
		{
			TextStyleDescription description = GetTextStyleDescription(type);
			if (description == null)
				throw new Exception("Couldn't find text style description for type:" + type);

			return new TextStyle(GetCachedFont(description), description.ForeColor);
		}

		/// <summary>
		/// scaleWidth turns the description's integer width into the pen's width; only
		/// SolidPenDescription is handled, and other kinds throw.
		/// </summary>
		protected virtual Drawing.Pen CreatePen(TPenType type, Func<int, int> scaleWidth)
		{
			var description = GetPenDescription(type);
			if (description == null)
				throw new Exception("Couldn't find pen description for type:" + type);

			if (description is SolidPenDescription)
			{
				var solidDescription = (SolidPenDescription)description;
				return new Drawing.Pen(
					solidDescription.Color,
					scaleWidth(solidDescription.Width));
			}

			throw new Exception();
		}

		protected virtual Drawing.Image CreateImage(TImageType type, bool highDpi)
		{
			var description = GetImageDescription(type);
			if (description == null)
				throw new Exception("Couldn't find image description for type:" + type);

			// With the defaults, base name "Icons.Save" and highDpi true give
			// "Icons.Save_HighDpi.png".
			string name = GetImageResourceName(description.ResourceName, highDpi);

			// A null stream means no resource with that exact name exists in the assembly, for
			// example a missing high-DPI variant.
			Stream stream = description.Assembly.GetManifestResourceStream(name);
			if (stream == null)
			{
				throw new Exception(string.Format(
					"Couldn't load embedded resource {0} from assembly {1}",
					name,
					description.Assembly.FullName));
			}

			return Drawing.Image.FromStream(stream);
		}

		protected virtual AlphaImageList CreateImageList(TImageListType type, bool highDpi)
		{
			var description = GetImageListDescription(type);
			if (description == null)
				throw new Exception("Couldn't find image list description for type:" + type);

			string name = GetImageResourceName(description.ResourceName, highDpi);

			// The resolved name already includes the DPI suffix and extension, so the helper
			// receives the full resource name.
			return AlphaImageListHelper.LoadImageListFromStrip(description.Assembly, name);
		}

		/// <summary>
		/// Lookup-or-create: if load throws, nothing is stored and the next request tries again.
		/// Loaders may call GetResource on other dictionaries, as GetImage does, because each call
		/// touches only the dictionary passed in.
		/// </summary>
		private static TResource GetResource<TType, TResource>(IDictionary<TType, TResource> resources, TType type, Func<TType, TResource> load)
		{
			TResource resource;

			if (!resources.TryGetValue(type, out resource))
			{
				resource = load(type);
				resources.Add(type, resource);
			}

			return resource;
		}

		/// <summary>
		/// Values are disposed before Clear, so the dictionary keeps no disposed objects
		/// afterwards.
		/// </summary>
		private static void DisposeDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary) where TValue : IDisposable
		{
			foreach (var value in dictionary.Values)
			{
				value.Dispose();
			}
			dictionary.Clear();
		}

		private string GetImageResourceName(string resourceName, bool highDpi)
		{
			return resourceName + (highDpi ? ImageResourceNameHighDpiSuffix : string.Empty) + ImageResourceFileExtension;
		}

        /// <summary>
        /// Text styles that share family, size and style get the same Font instance. For example, a
        /// 9-point regular style in black and one in red both resolve to one cached Font.
        /// </summary>
        private Drawing.Font GetCachedFont(TextStyleDescription description)
		{
            var index = Tuple.Create(description.FamilyName, description.EmSize, description.Style);
            if (fonts.TryGetValue(index, out Drawing.Font font))
                return font;

            font = new Drawing.Font(description.FamilyName, description.EmSize, description.Style);
            fonts.Add(index, font);
            return font;
		}

		private readonly Dictionary<TBrushType, Drawing.Brush> brushes = new Dictionary<TBrushType, Drawing.Brush>();
		private readonly Dictionary<TPenType, Drawing.Pen> pens = new Dictionary<TPenType, Drawing.Pen>();
		/// <summary>
		/// scaledImages holds the wrappers; images and imagesHighDpi hold the underlying images
		/// they load, and all three are disposed separately.
		/// </summary>
		private readonly Dictionary<TImageType, DisplayScaledImage> scaledImages = new Dictionary<TImageType, DisplayScaledImage>();
		private readonly Dictionary<TImageType, Drawing.Image> images = new Dictionary<TImageType, Drawing.Image>();
		private readonly Dictionary<TImageType, Drawing.Image> imagesHighDpi = new Dictionary<TImageType, Drawing.Image>();
		private readonly Dictionary<TImageListType, DisplayScaledAlphaImages> scaledImageLists = new Dictionary<TImageListType, DisplayScaledAlphaImages>();
		private readonly Dictionary<TImageListType, AlphaImageList> imageLists = new Dictionary<TImageListType, AlphaImageList>();
		private readonly Dictionary<TImageListType, AlphaImageList> imageListsHighDpi = new Dictionary<TImageListType, AlphaImageList>();
		private readonly Dictionary<TTextStyleType, TextStyle> textStyles = new Dictionary<TTextStyleType, TextStyle>();
		/// <summary>
		/// Keyed by family, size and style, matching the fields of TextStyleDescription apart from
		/// colour.
		/// </summary>
		private readonly Dictionary<Tuple<Drawing.FontFamily, double, Drawing.FontStyle>, Drawing.Font> fonts = new Dictionary<Tuple<Drawing.FontFamily, double, Drawing.FontStyle>, Drawing.Font>();
	}

	/// <summary>
	/// Static helpers that route caret, cursor, scroll bar, colour and DPI requests to
	/// UI.AbstractControl and UI.Display.
	/// </summary>
	public static class PlatformUtils
	{
		/// <summary>
		/// Runs once, before the first member of PlatformUtils is used. It queues
		/// ScaleFactorChanged as an idle task and subscribes a handler that copies each
		/// Drawing.SystemColors value into ReflectionSystemColors whenever system colours change.
		/// The subscription is never removed.
		/// </summary>
		static PlatformUtils()
		{
			UI.App.AddIdleTask(() => ScaleFactorChanged());

			UI.SystemSettings.SystemColorsChanged += () =>
			{
				ReflectionSystemColors.ActiveBorder = Drawing.SystemColors.ActiveBorder;
				ReflectionSystemColors.ActiveCaption = Drawing.SystemColors.ActiveCaption;
				ReflectionSystemColors.ActiveCaptionText = Drawing.SystemColors.ActiveCaptionText;
				ReflectionSystemColors.AppWorkspace = Drawing.SystemColors.AppWorkspace;
				ReflectionSystemColors.ButtonFace = Drawing.SystemColors.ButtonFace;
				ReflectionSystemColors.ButtonHighlight = Drawing.SystemColors.ButtonHighlight;
				ReflectionSystemColors.ButtonShadow = Drawing.SystemColors.ButtonShadow;
				ReflectionSystemColors.Control = Drawing.SystemColors.Control;
				ReflectionSystemColors.ControlDark = Drawing.SystemColors.ControlDark;
				ReflectionSystemColors.ControlDarkDark = Drawing.SystemColors.ControlDarkDark;
				ReflectionSystemColors.ControlLight = Drawing.SystemColors.ControlLight;
				ReflectionSystemColors.ControlLightLight = Drawing.SystemColors.ControlLightLight;
				ReflectionSystemColors.ControlText = Drawing.SystemColors.ControlText;
				ReflectionSystemColors.Desktop = Drawing.SystemColors.Desktop;
				ReflectionSystemColors.GradientActiveCaption = Drawing.SystemColors.GradientActiveCaption;
				ReflectionSystemColors.GradientInactiveCaption = Drawing.SystemColors.GradientInactiveCaption;
				ReflectionSystemColors.GrayText = Drawing.SystemColors.GrayText;
				ReflectionSystemColors.Highlight = Drawing.SystemColors.Highlight;
				ReflectionSystemColors.HighlightText = Drawing.SystemColors.HighlightText;
				ReflectionSystemColors.HotTrack = Drawing.SystemColors.HotTrack;
				ReflectionSystemColors.InactiveBorder = Drawing.SystemColors.InactiveBorder;
				ReflectionSystemColors.InactiveCaption = Drawing.SystemColors.InactiveCaption;
				ReflectionSystemColors.InactiveCaptionText = Drawing.SystemColors.InactiveCaptionText;
				ReflectionSystemColors.Info = Drawing.SystemColors.Info;
				ReflectionSystemColors.InfoText = Drawing.SystemColors.InfoText;
				ReflectionSystemColors.Menu = Drawing.SystemColors.Menu;
				ReflectionSystemColors.MenuBar = Drawing.SystemColors.MenuBar;
				ReflectionSystemColors.MenuHighlight = Drawing.SystemColors.MenuHighlight;
				ReflectionSystemColors.MenuText = Drawing.SystemColors.MenuText;
				ReflectionSystemColors.ScrollBar = Drawing.SystemColors.ScrollBar;
				ReflectionSystemColors.Window = Drawing.SystemColors.Window;
				ReflectionSystemColors.WindowFrame = Drawing.SystemColors.WindowFrame;
				ReflectionSystemColors.WindowText = Drawing.SystemColors.WindowText;
			};
		}

		public static void ImageListMakeBkColorTransparent(Drawing.ImageList imageList)
		{
		}

		/// <summary>
		/// Each call wraps the control in a new MitaVoPainter; nothing is cached.
		/// </summary>
		public static MitaVo.IPainter CreatePainter(UI.Control control)
		{
            return new MitaVo.MitaVoPainter(control);
		}

        public static Drawing.Color MakeColorDarkerDarker(Drawing.Color color)
        {
            return color.DarkerDarker();
        }

        public static Drawing.Color MakeColorDarker(Drawing.Color color)
        {
            return color.Darker();
        }

        /// <summary>
        /// Delegates the dark/light decision to ControlPaint.IsDark.
        /// </summary>
        public static bool IsDarkColor(Drawing.Color color)
        {
            return Drawing.ControlPaint.IsDark(color);
        }

        public static Drawing.Color MakeColorLighterLighter(Drawing.Color color)
        {
            return color.LighterLighter();
        }

        public static Drawing.Color MakeColorLighter(Drawing.Color color)
        {
            return color.Lighter();
        }

        /// <summary>
        /// Only turns large images on: a maximum scale factor of 1.5 sets UseLargeImages to true,
        /// while 1.0 leaves it unchanged. The flag is never reset here, and nothing happens when no
        /// display factory exists.
        /// </summary>
        public static void ScaleFactorChanged()
        {
            if (UI.Display.HasFactory && UI.Display.MaxScaleFactor > 1)
            {
                DisplayImages.UseLargeImages = true;
            }
		}

		/// <summary>
		/// A null control falls back to the primary display's DPI.
		/// </summary>
		public static Drawing.SizeD GetScreenCaps(UI.AbstractControl control)
        {
            if (control == null)
                return (Drawing.SizeD)UI.Display.Primary.DPI;
            return control.GetDPI();
		}

        public static Drawing.Font GetFont(UI.AbstractControl control)
		{
			return control.RealFont;
		}

		/// <summary>
		/// font.SizeInPixels is in device pixels and is converted to the control's
		/// device-independent units.
		/// </summary>
		public static double GetFontHeight(Drawing.Font font, UI.AbstractControl control)
        {
            return control.PixelToDip(font.SizeInPixels);
        }

        /// <summary>
        /// Coordinates arrive in DIPs and are converted to pixels. When no caret exists, the call
        /// does nothing, which happens after HideAndDisposeCaret.
        /// </summary>
        public static void CaretSetPosition(UI.AbstractControl control, double x, double y)
        {
			if (control.Caret == null)
				return;
			var xPixels = control.PixelFromDip(x);
			var yPixels = control.PixelFromDip(y);
			control.Caret.Position = new Drawing.PointI(xPixels, yPixels);
		}

        /// <summary>
        /// Width and height are DIPs, converted to pixels before the caret is created, shown and
        /// attached to the control.
        /// </summary>
        public static void CreateAndShowCaret(UI.AbstractControl control, int width, int height)
        {
			var widthPixels = control.PixelFromDip(width);
			var heightPixels = control.PixelFromDip(height);
			var caret = new UI.Caret(control, widthPixels, heightPixels);
			caret.Show(true);
            control.Caret = caret;
		}

        public static float GetDpiScale(UI.AbstractControl control)
        {
            return (float)control.ScaleFactor;
        }

        /// <summary>
        /// Both calls are null-conditional, so this works when no caret exists. Setting Caret to
        /// null makes later CaretSetPosition calls return early.
        /// </summary>
        public static void HideAndDisposeCaret(UI.AbstractControl control)
        {
            control.Caret?.Hide();
            control.Caret?.Dispose();
            control.Caret = null;
		}

        /// <summary>
        /// A null cursor falls back to the I-beam.
        /// </summary>
        public static void SetCursor(UI.AbstractControl control, UI.Cursor cursor)
        {
            control.Cursor = cursor ?? UI.Cursors.IBeam;
        }

        public static void SendSetCursorMessage(UI.AbstractControl control)
        {
        }

        /// <summary>
        /// The Type overload of GetManifestResourceStream scopes the resource name by the type's
        /// namespace. A missing resource throws instead of returning null.
        /// </summary>
        public static UI.Cursor CursorFromResource(Type type, string resource)
        {
            var stm = type.Module.Assembly.GetManifestResourceStream(type, resource);
            if (stm == null)
                throw new Exception();

            return new UI.Cursor(stm, UI.BitmapType.Any);
        }

        public static bool InitializeFlatSB(UI.AbstractControl control)
        {
            return true;
		}

        public static void UninitializeFlatSB(UI.AbstractControl control)
        {
        }

        /// <summary>
        /// The deltas and rectangles are not used; the whole control is repainted.
        /// </summary>
        public static void ScrollWindow(
            UI.AbstractControl control,
            double deltaX,
            double deltaY,
			Drawing.RectD scrollR,
			Drawing.RectD updateR)
        {
            control.Invalidate();
		}

        /// <summary>
        /// Codes 0 through 7 map one to one to the cases below; any other value, including
        /// negatives, maps to EndScroll.
        /// </summary>
        public static UI.ScrollEventType GetScrollType(int code)
        {
            switch (code)
            {
                case 0: return UI.ScrollEventType.SmallDecrement;
                case 1: return UI.ScrollEventType.SmallIncrement;
                case 2: return UI.ScrollEventType.LargeDecrement;
                case 3: return UI.ScrollEventType.LargeIncrement;
                case 4: return UI.ScrollEventType.ThumbPosition;
                case 5: return UI.ScrollEventType.ThumbTrack;
                case 6: return UI.ScrollEventType.First;
                case 7: return UI.ScrollEventType.Last;
                default: return UI.ScrollEventType.EndScroll;
            }
        }

        /// <summary>
        /// size is raised to at least pageSize, so size 50 with pageSize 80 gives Range 80 and
        /// leaves no room to scroll. A non-positive size or page resets the bar to
        /// UI.ScrollBarInfo.Default. The flat argument is ignored.
        /// </summary>
        public static void SetScrollBar(UI.AbstractControl control, bool flat, int size, int pageSize, bool isVertical)
        {
            if (size < pageSize)
                size = pageSize;

            if (size<=0 || pageSize<=0)
            {
                control.SetScrollBarInfo(isVertical, UI.ScrollBarInfo.Default);
                return;
            }

            var originalInfo = control.GetScrollBarInfo(isVertical);
            // The clone is compared with the original afterwards, so SetScrollBarInfo is skipped
            // when nothing changed.
            var info = originalInfo.Clone();

            info.PageSize = pageSize;
            info.Range = size;

            // A hidden bar is made visible whenever it gets a valid range.
            if (info.Visibility == UI.HiddenOrVisible.Hidden)
            {
                info.Visibility = UI.HiddenOrVisible.Visible;
            }

            if (originalInfo == info)
                return;

            control.SetScrollBarInfo(isVertical, info);
        }

        /// <summary>
        /// Unlike SetScrollBar, this writes the info back every time and also forces a hidden bar
        /// to become visible.
        /// </summary>
        public static void SetScrollPos(UI.AbstractControl control, bool flat, int pos, bool isVertical)
        {
            var current = control.GetScrollBarInfo(isVertical);
            var newSI = current.WithPosition(pos);
            
            if (newSI.Visibility == UI.HiddenOrVisible.Hidden)
            {
                newSI.Visibility = UI.HiddenOrVisible.Visible;
            }

            control.SetScrollBarInfo(isVertical, newSI);
        }

        public static int GetScrollPos(UI.AbstractControl control, bool flat, bool isVertical)
        {
            return control.GetScrollBarValue(isVertical);
        }

        /// <summary>
        /// Returns the large change, which is the page size that SetScrollBar stores.
        /// </summary>
        public static int GetScrollSize(UI.AbstractControl control, bool flat, bool isVertical)
        {
            return control.GetScrollBarLargeChange(isVertical);
		}

        /// <summary>
        /// isVertical is ignored; the larger of the system scroll bar width and height is returned
        /// for either direction.
        /// </summary>
        public static int GetScrollSize(bool isVertical)
        {
            var width = UI.SystemSettings.GetMetric(UI.SystemSettingsMetric.ScrollWidth);
            var height = UI.SystemSettings.GetMetric(UI.SystemSettingsMetric.ScrollHeight);
            return Math.Max(width, height);
        }

        /// <summary>
        /// The position is read with the control's scale factor, so the result is in that control's
        /// units.
        /// </summary>
        public static Drawing.PointD GetMousePos(UI.AbstractControl control)
        {
            return UI.Mouse.GetPosition(control.ScaleFactor);
        }
    }
}
