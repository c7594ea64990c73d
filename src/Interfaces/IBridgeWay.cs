/*
 * Lets a configuration reset to standard settings or take another one's settings.
 */
using SelraNia.Models;
using SelraNia.ViewModels;

namespace SelraNia.Interfaces
{
    public interface IBridgeWay
    {
        void StandardConfig();
        void Clone(IBridgeWay source);



    }


}
