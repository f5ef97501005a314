using MitaVo;

#if ANDROID
namespace Veldevik.Editor;

public class SyntaxEditDialog : MitaVo.Window
{
    public SyntaxEditDialog()
    {
        ShowSizeGrip = true;
        MinWidth = 200;
        MinHeight = 150;
    }
}
#endif
