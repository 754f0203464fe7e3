/*
 * Drawing visual that renders its content with aliased, non-antialiased edges.
 */
using System.Windows.Media;

namespace midavan.Control
    {
    internal class DrawingVisualAliased : DrawingVisual
        {
        public DrawingVisualAliased() => VisualEdgeMode = EdgeMode.Aliased;
        }
    }
