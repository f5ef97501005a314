// Stand-in for the maker's MitaVo.PlatformViewHandler: the MAUI handler of ControlView. On a host
// without a platform (plain net10.0) its platform view is the hosted toolkit control itself.
using Microsoft.Maui.Handlers;

namespace MitaVo
{
    public class PlatformViewHandler : ViewHandler<ControlView, object>
    {
        public PlatformViewHandler()
            : base(ViewMapper)
        {
        }

        protected override object CreatePlatformView() => VirtualView?.Control ?? new object();
    }
}
