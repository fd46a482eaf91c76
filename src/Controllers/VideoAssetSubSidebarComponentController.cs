/*
 * Builds a VideoAssetSubSidebarComponentView around the primary UIDocument itself rather than a
 * new instance of its tree, and leaves init, models and view events empty.
 */
using Dravinor.Views;

namespace Dravinor.Controllers
{
    public class VideoAssetSubSidebarComponentController : Controller<VideoAssetSubSidebarComponentView>
    {
	    protected override void Init()
		{
			
		}
		
		protected override void RegisterModels()
		{
			
		}

		protected override VideoAssetSubSidebarComponentView InstantiateView()
		{
			return new VideoAssetSubSidebarComponentView(primaryUIDocument);
		}

		protected override void RegisterViewEvents()
		{
			
		}
    }
}
