/*
 * An about-box page that raises navigation requests and receives its host.
 */
namespace JaldeMex.BrandIdentity.AboutBox
{
    public interface IView
    {
        event System.EventHandler<NavigationEventArgs> NavigateTo;

        void SetAboutView(IAboutView aboutView);
    }
}
