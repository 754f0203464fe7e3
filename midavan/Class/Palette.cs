using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace midavan.Class
{
    /// <summary>
    /// A set of paint colours shown in the palette
    /// </summary>
    public class Palette
    {
        /// <summary>
        /// All palettes, 20 colours each. Pure black is left out, since ColoringManager never
        /// holds it.
        /// </summary>
        public static readonly List<Palette> Palettes = new List<Palette>
        {
            new Palette("#E6194B #F58231 #FFE119 #BFEF45 #3CB44B #42D4F4 #4363D8 #911EB4 #F032E6 #A9A9A9 " +
                        "#800000 #9A6324 #808000 #469990 #000075 #FABED4 #FFD8B1 #AAFFC3 #DCBEFF #FFFFFF"),
            new Palette("#FFB3BA #FFDFBA #FFFFBA #BAFFC9 #BAE1FF #D7BAFF #FFC6FF #C9C9FF #B5EAD7 #E2F0CB " +
                        "#FFDAC1 #FF9AA2 #C7CEEA #F3D1F4 #F5E6CC #D4F0F0 #FCE1E4 #E8DFF5 #DAEAF6 #F0F0F0"),
            new Palette("#5D4037 #795548 #A1887F #D7CCC8 #8D6E63 #6D4C41 #33691E #558B2F #7CB342 #C5E1A5 " +
                        "#827717 #AFB42B #E65100 #F57C00 #FFB74D #BF360C #263238 #546E7A #90A4AE #ECEFF1"),
        };

        /// <summary>
        /// Colours in palette order
        /// </summary>
        public Color[] Colors { get; }

        /// <summary>
        /// Make a palette from colours written as #RRGGBB, separated by spaces
        /// </summary>
        /// <param name="colors">The colours</param>
        public Palette(string colors)
        {
            Colors = colors.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(c => (Color)ColorConverter.ConvertFromString(c)).ToArray();
        }

        /// <summary>
        /// Where a colour is in this palette
        /// </summary>
        /// <param name="color">The colour</param>
        /// <returns>Its index, or -1 when absent</returns>
        public int IndexOfColor(Color color)
        {
            return Array.IndexOf(Colors, color);
        }
    }
}
