namespace CameraViewControl.Enums
{
    public enum Orientation
    {
        Portrait,
        LandscapeLeft,
        LandscapeRight,
        /// <summary>
        /// None follows the three real orientations, so casting an int past LandscapeRight gives an
        /// undefined value, not None.
        /// </summary>
        None
    }
}
namespace FoodJournal.Annotations
{
    public enum AssertionConditionType
    {
        IS_TRUE = 0, 
        IS_FALSE = 1, 
        IS_NULL = 2, 
        IS_NOT_NULL = 3, 
    }
    /// <summary>
    /// Flags enum: values combine bitwise, so None (0) can't be tested with HasFlag, which is true
    /// for every value.
    /// </summary>
    [System.Flags]
    public enum CollectionAccessType
    {
        None = 0, 
        Read = 1, 
        ModifyExistingContent = 2, 
        /// <summary>
        /// UpdatedContent is 6, so it includes the ModifyExistingContent bit (2) plus 4; a test for
        /// ModifyExistingContent also matches UpdatedContent.
        /// </summary>
        UpdatedContent = 6, 
    }
    [System.Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is 7, the union of Access, Assign and InstantiatedWithFixedConstructorSignature
        /// (1|2|4); it leaves out InstantiatedNoFixedConstructorSignature (8).
        /// </summary>
        Default = 7, 
        Access = 1, 
        Assign = 2, 
        InstantiatedWithFixedConstructorSignature = 4, 
        InstantiatedNoFixedConstructorSignature = 8, 
    }
    [System.Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default and Itself share the value 1, so they are the same flag; WithMembers (3) is
        /// Itself plus Members.
        /// </summary>
        Default = 1, 
        Itself = 1, 
        Members = 2, 
        WithMembers = 3, 
    }
}
namespace CarouselView.FormsPlugin.Abstractions
{
    public enum CarouselViewOrientation
    {
        Horizontal,
        Vertical
    }
    public enum IndicatorsShape
    {
        Circle,
        Square
    }
}
namespace FoodJournal.Controls
{
    public enum FloatingActionButtonSize
    {
        Normal,
        Mini
    }
}
namespace FoodJournal.Controls.Containers
{
    public interface IAnimatingView
    {
        double GetTargetHeight(double width);
    }
}
namespace FoodJournal.Controls.Graph
{
    public interface IGraphDataSource
    {
        int FixedColumnCount { get; }
        int OnlySerie { get; }
        string[] GetSeries();
        FoodJournal.Controls.Graph.GraphBarColumn GetColumn(int column);
        /// <summary>
        /// min and max are passed by ref so the source can widen or keep the scale; oldmin and
        /// oldmax carry the previous range.
        /// </summary>
        void GetScale(ref double min, ref double max, double oldmin, double oldmax);
        string[] CustomYAxis(double ScaleMin, double ScaleDelta);
        void GetColors(System.Collections.Generic.List<FoodJournal.Controls.Graph.GraphSeries> series);
        double? GetGoal();
        bool BarClicked(int column, int serie);
        bool LegendClicked(int serie);
        FoodJournal.Controls.Graph.RenderParameters GetRenderParameters();
        bool IsSerieAlwaysActive(int serie);
        bool IsLineMode();
        /// <summary>
        /// forward picks which side of the column the line is extended to, so a line can run past
        /// the first or last bar.
        /// </summary>
        FoodJournal.Controls.Graph.ExtendedLinePoint GetLineExtension(int column, bool forward);
    }
    public interface IGraphDrawer
    {
        int middlemargin { get; }
        /// <summary>
        /// Largest comes back through an out parameter next to the per-text bounds, so callers get
        /// the widest label in one call.
        /// </summary>
        FoodJournal.Controls.Graph.Rect[] GetTextBounds(string[] texts, out FoodJournal.Controls.Graph.Rect Largest);
        void DrawText(string text, int x, int y);
        void FillRect(int x1, int y1, int x2, int y2, Xamarin.Forms.Color color);
        void FillCircle(int x, int y, int w, Xamarin.Forms.Color color);
        void DrawLine(int x1, int y1, int x2, int y2, Xamarin.Forms.Color color);
        void DrawLine(int x1, int y1, int x2, int y2);
        void DrawDashedLine(int x1, int y1, int x2, int y2, Xamarin.Forms.Color color);
        /// <summary>
        /// StartClip and EndClip go in pairs; drawing between them is limited to cliprect.
        /// </summary>
        void StartClip(FoodJournal.Controls.Graph.Rect cliprect);
        void EndClip();
        FoodJournal.Controls.Graph.Rect GetBounds();
    }
}
namespace FoodJournal.Interfaces
{
    public interface IActionCell
    {
        event System.EventHandler<object> PrimaryEventRaised;
        event System.EventHandler<object> SecondaryEventRaised;
    }
    public interface IBaseCommand : System.Windows.Input.ICommand
    {
        void RaiseCanExecuteChanged();
    }
    public interface IContainerCell
    {
        event System.EventHandler<object> Removed;
        event System.EventHandler<object> PrimaryEventRaised;
        event System.EventHandler<object> SecondaryEventRaised;
    }
    public interface IHeaderModel : System.ComponentModel.INotifyPropertyChanged
    {
        string Text { get; set; }
        bool IsActive { get; set; }
        string Icon { get; set; }
        string UnselectedIcon { get; set; }
    }
    public interface ISurveyService
    {
        void ShowStandardSurvey(FoodJournal.PageModels.Base.BasePageModel pagemodel, FoodJournal.Framework.Models.StandardSurvey standardSurvey, System.Action<FoodJournal.Framework.Models.SurveyResponse> onSurveyCompleted);
        FoodJournal.Framework.Models.SurveyModel GetSurvey(FoodJournal.Framework.Models.StandardSurvey survey);
        void PerformSurveyAction(FoodJournal.PageModels.Base.BasePageModel page, FoodJournal.Framework.Models.SurveyAction action);
    }
    public interface ITextMeasureService
    {
        double MeasureTextHeight(string Text, double Width, double FontSize);
    }
}
namespace FoodJournal.PageModels.Base
{
    public interface ISplitMasterPage
    {
        /// <summary>
        /// Item1 is the detail page model type to open by default, and Item2 is the data handed to
        /// it.
        /// </summary>
        System.Tuple<System.Type, object> GetDefaultDetailPageModelTypeAndData();
    }
}
