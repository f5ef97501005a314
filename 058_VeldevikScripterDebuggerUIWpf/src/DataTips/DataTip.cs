/*
 * Declares the states a data tip passes through and whether it evaluates a value or its children.
 * It also declares the public data tip contract and an internal one that adds painting,
 * single-item expansion, scrolling and add-to-watch requests.
 */
using System;
using System.Windows;
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.Debugger.UI.Wpf.DataTips.Painting;

namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips
{
	public enum DataTipState
	{
		Evaluating,
		Visible,
		Hidden,
	}

	public enum DataTipEvaluationMode
	{
		Value,
		Children,
	}

	public interface IDataTip
	{
		event EventHandler<AddToWatchClickEventArgs> AddWatchRequested;

		DataTipState State { get; }

		DataTipShowParameters Parameters { get; }

		XamlTheme CurrentTheme { get; set; }

		/// <summary>
		/// Returns <see cref="Rect.Empty"/> until onscreen.
		/// </summary>
		Rect ScreenBounds { get; }

		bool HasExpandedItem { get; }

		void Close();
	}

	/// <summary>
	/// Declared internal, so painter access, item expansion and scrolling are reachable only inside
	/// this assembly; outside callers see only IDataTip.
	/// </summary>
	internal interface IDataTipInternal : IDataTip
	{
		DataTipPainter Painter { get; }

		void ExpandItem(EvaluationResult item, Rect itemScreenBounds, Func<bool> confirmPopupDisplayCallback);

		void CollapseExpandedItem();

		bool IsItemExpanded(EvaluationResult item);

		bool IsItemExpanding(EvaluationResult item);

		/// <summary>
		/// CanScroll and Scroll take the direction as a flag, true meaning up.
		/// </summary>
		bool CanScroll(bool up);

		void Scroll(bool up);

		void RequestAddWatch(string expression);
	}
}
