/*
 * Pairs a text label with a memory usage figure, and neither can be changed once set. The internal
 * constructor lets only this assembly create instances, while both values are readable anywhere.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using System.Windows.Threading; 
using System.Windows.Resources;
using System.Xml.Serialization;
using Microsoft.Phone.Shell; 

namespace Craigslist
{
    public class MemoryCheckpoint
    {
        internal MemoryCheckpoint(string text, long memoryUsage)
        {
            Text = text;
            MemoryUsage = memoryUsage;
        }

        public string Text { get; private set; }
        public long MemoryUsage { get; private set; }
    }
}
