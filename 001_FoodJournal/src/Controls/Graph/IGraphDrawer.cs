/*
 * A drawing surface in integer coordinates. It measures and draws text, fills rectangles and
 * circles, draws solid and dashed lines, clips between StartClip and EndClip, and reports its
 * bounds.
 */
namespace FoodJournal.Controls.Graph
{
    public interface IGraphDrawer
    {
        int middlemargin { get; }
        FoodJournal.Controls.Graph.Rect[] GetTextBounds(string[] texts, out FoodJournal.Controls.Graph.Rect Largest);
        void DrawText(string text, int x, int y);
        void FillRect(int x1, int y1, int x2, int y2, Xamarin.Forms.Color color);
        void FillCircle(int x, int y, int w, Xamarin.Forms.Color color);
        void DrawLine(int x1, int y1, int x2, int y2, Xamarin.Forms.Color color);
        void DrawLine(int x1, int y1, int x2, int y2);
        void DrawDashedLine(int x1, int y1, int x2, int y2, Xamarin.Forms.Color color);
        void StartClip(FoodJournal.Controls.Graph.Rect cliprect);
        void EndClip();
        FoodJournal.Controls.Graph.Rect GetBounds();
    }
}
