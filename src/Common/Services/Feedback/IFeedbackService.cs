/*
 * Asynchronously tries to show trigger-based feedback when it is due.
 */
namespace Belnono.UI.Common.Services.Feedback {
    using System.Threading.Tasks;

    public interface IFeedbackService {
        Task TryShowFeedbackViaTriggerIfNeededAsync();
    }
}
