/*
 * Declares KImageCollection, a class with no members, used as the type of KImageList.Images.
 */
namespace Mivinex.WinForm
{
    public class KImageCollection
    {  
    }
}
