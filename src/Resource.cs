/*
 * Makes the generated Android resource constants available under the app namespace.
 */
using _Microsoft.Android.Resource.Designer;

namespace DraraRen
{
    public class Resource : ResourceConstant
    {
    }
}
