/*
 * Names the three desktop layouts that SetDesktopBackground turns into registry values.
 */
namespace TalraTro
{
    public enum DesktopBackgroundStyle
    {
        Stretched,
        Centered,
        Tiled
    }
}
