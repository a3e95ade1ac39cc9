// Stand-in for FontAwesome.WPF's FontAwesomeIcon: the icons the suite's XAML names, each valued
// at its character in the Font Awesome 4.7 font.
namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        None = 0x0,
        Phone = 0xf095,
        Umbrella = 0xf0e9,
        FileImageOutline = 0xf1c5,
    }
}
