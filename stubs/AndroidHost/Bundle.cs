// Stands in for Android: Android.OS.Bundle, the saved activity state.
namespace Android.OS;

public class Bundle
{
}
