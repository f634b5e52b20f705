/*
 * The base class for scene transition effects that survive a scene load. While enabled, it
 * registers with SceneChanger and listens for sceneLoaded. Initialize moves the stage to In,
 * CommitToScene moves it to Changing and hands off to the changer, the load event moves it to Out,
 * and CompleteEffect moves it to Complete and destroys the object, raising a scene change event
 * along the way.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ObraNex.ENA4
{
    public abstract class SceneTransition : MonoBehaviour
    {
        protected SceneChanger sceneChanger;
        protected TransitionStage Stage { get; private set; } = TransitionStage.Uninitialized;

        protected virtual void Awake()
        {
            // The object is kept across loads so the effect can cover both the old scene and the
            // new one.
            DontDestroyOnLoad(gameObject);
        }

        protected virtual void OnEnable()
        {
            SceneManager.sceneLoaded += OnLevelFinishedLoading;
            SceneChanger.AddTransition(this);
        }

        protected virtual void OnDisable()
        {
            SceneManager.sceneLoaded -= OnLevelFinishedLoading;
            SceneChanger.RemoveTransition(this);
        }

        public virtual void Initialize(SceneChanger changer)
        {
            sceneChanger = changer;
            Stage = TransitionStage.In;
            SceneChanger.InvokeSceneChangeEvent(new SceneChanger.SceneChangeEventArgs(
                SceneChanger.SceneChangeContext.TransitionIn, sceneChanger));
        }

        protected virtual void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
        {
            // Any scene load while the transition is enabled moves the stage to Out, whatever
            // stage it was in.
            Stage = TransitionStage.Out;
            SceneChanger.InvokeSceneChangeEvent(new SceneChanger.SceneChangeEventArgs(
                SceneChanger.SceneChangeContext.TransitionOut, sceneChanger));
        }

        public void CommitToScene()
        {
            // It unregisters first, and the Changing check makes repeated calls, such as an Update
            // loop calling every frame, reach the changer only once.
            SceneChanger.RemoveTransition(this);
            if (Stage != TransitionStage.Changing)
            {
                Stage = TransitionStage.Changing;
                sceneChanger.CommitToScene();
            }
        }

        public void CompleteEffect()
        {
            Stage = TransitionStage.Complete;
            SceneChanger.InvokeSceneChangeEvent(new SceneChanger.SceneChangeEventArgs(
                SceneChanger.SceneChangeContext.TransitionComplete, sceneChanger));
            Destroy(gameObject);
        }

        protected enum TransitionStage
        {
            Uninitialized,
            In,
            Changing,
            Out,
            Complete
        }
    }
}
