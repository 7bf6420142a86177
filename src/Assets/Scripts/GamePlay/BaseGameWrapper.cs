/*
 * Abstract contract for a game backend. StartChapter loads a chapter and reports through
 * callbacks. The other members give the initial state, or send an answer or typed text and return
 * the next state through a callback.
 */
namespace Assets.Scripts.GamePlay
{
    public abstract class BaseGameWrapper
    {
        public abstract void StartChapter(int chapterId, System.Action onDataLoaded, System.Action<string, int, int> onProgress);

        public abstract GamePlayScreenState GetInitialGamePlayScreenState();

        public abstract void SendAnswer(System.Action<GamePlayScreenState> OnAnswerReceived);

        public abstract void SendAnswer(int answerId, System.Action<GamePlayScreenState> OnAnswerReceived);
        public abstract void SendInputString(string text, System.Action<GamePlayScreenState> OnAnswerReceived); 
    }
}
