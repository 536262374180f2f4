/*
 * Editor subclass that adds no behaviour beyond the base constructor.
 */
using Xamarin.Forms;

namespace SELTEVIA.RemoteManager.Core.Controls
{
    public class CustomEditor : Editor
    {
        public CustomEditor()
        {

        }
    }
}
