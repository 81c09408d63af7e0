// Stands in for Android: the base class of the generated Resource designer.
namespace _Microsoft.Android.Resource.Designer;

public class ResourceConstant
{
}
