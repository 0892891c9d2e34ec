/*
 * Shows a standard survey for a page model and calls back with the response. It also returns a
 * survey's model and carries out a survey action on a page.
 */
namespace FoodJournal.Interfaces
{
    public interface ISurveyService
    {
        void ShowStandardSurvey(FoodJournal.PageModels.Base.BasePageModel pagemodel, FoodJournal.Framework.Models.StandardSurvey standardSurvey, System.Action<FoodJournal.Framework.Models.SurveyResponse> onSurveyCompleted);
        FoodJournal.Framework.Models.SurveyModel GetSurvey(FoodJournal.Framework.Models.StandardSurvey survey);
        void PerformSurveyAction(FoodJournal.PageModels.Base.BasePageModel page, FoodJournal.Framework.Models.SurveyAction action);
    }
}
