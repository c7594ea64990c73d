/*
 * Extends IBridgeWayVM with a write-only change flag and a settable IBridgeWay reference.
 */
using SelraNia.Models;
using SelraNia.ViewModels;

namespace SelraNia.Interfaces
{
    public interface IConfigVM : IBridgeWayVM
    {
        bool ConfigurationChanged { set; }

        IBridgeWay BridgeWayI { get; set; }
        
    }
}
