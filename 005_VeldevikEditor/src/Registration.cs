using Microsoft.Maui.Hosting;

namespace Veldevik.Editor;

/// <summary>
/// Call UseVeldevikEditor on the app builder before building, or SyntaxEditView has no handler to
/// create its platform view.
/// </summary>
public static class Registration
{
    public static MauiAppBuilder UseVeldevikEditor(this MauiAppBuilder builder)
    {
        builder.ConfigureMauiHandlers(h =>
        {
#pragma warning disable CA1416
            h.AddHandler<SyntaxEditView, MitaVo.PlatformViewHandler>();
#pragma warning restore CA1416
        });

        return builder;
    }
}
