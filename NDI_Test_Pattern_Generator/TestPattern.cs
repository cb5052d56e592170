/*
 * A plain data holder pairing a display name and icon with a resource string and user flag.
 */
using System.Windows.Media.Imaging;

namespace Application_Network_TestPatterns;

public class TestPattern
{
    public TestPattern() { }

    public string YuvResource { get; set; }
    public BitmapFrame Icon { get; set; }
    public string DisplayName { get; set; }
    public bool IsUserPattern { get; set; }
}
