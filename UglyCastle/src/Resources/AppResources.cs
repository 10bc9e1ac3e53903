namespace UglyCastle.Resources
{
    /// <summary>
    /// The class the app's string resources generate; the app's code and XAML use none of its
    /// strings, only the class itself.
    /// </summary>
    public class AppResources
    {
    }
}
