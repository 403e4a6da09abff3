/*
 * Declares an empty class with only a parameterless constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Craigslist
{
    public class CraigslistItem
    {
        public CraigslistItem()
        {
        }
    }

}
