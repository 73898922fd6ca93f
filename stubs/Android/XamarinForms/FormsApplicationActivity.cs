// Stand-in for Xamarin.Forms.Platform.Android: the activity that shows a Forms application.
using Android.App;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// LoadApplication makes the app current and shows its MainPage; the activity's lifecycle drives the app's
    /// OnStart / OnSleep / OnResume as Xamarin.Forms does on a device.
    /// </summary>
    public class FormsApplicationActivity : Activity
    {
        enum LifecycleState
        {
            None,
            OnCreate,
            OnStart,
            OnResume,
            OnPause,
            OnStop,
            OnRestart,
            OnDestroy
        }

        Application application;
        LifecycleState previousState = LifecycleState.None;
        LifecycleState currentState = LifecycleState.None;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            previousState = LifecycleState.None;
            currentState = LifecycleState.OnCreate;
        }

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new System.ArgumentNullException(nameof(application));
            // Unlike the Xamarin.Forms activity, which also builds a platform and sets the
            // MainPage's view as the content view, this only stores the app and makes it current.
            Xamarin.Forms.Application.SetCurrentApplication(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            Transition(LifecycleState.OnStart);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            Transition(LifecycleState.OnRestart);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Transition(LifecycleState.OnResume);
        }

        protected override void OnPause()
        {
            base.OnPause();
            Transition(LifecycleState.OnPause);
        }

        protected override void OnStop()
        {
            base.OnStop();
            Transition(LifecycleState.OnStop);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Transition(LifecycleState.OnDestroy);
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage != null && application.MainPage.SendBackButtonPressed())
            {
                return;
            }
            base.OnBackPressed();
        }

        void Transition(LifecycleState state)
        {
            previousState = currentState;
            currentState = state;
            if (application == null)
            {
                return;
            }
            if (previousState == LifecycleState.OnCreate && currentState == LifecycleState.OnStart)
            {
                application.SendStart();
            }
            else if (previousState == LifecycleState.OnRestart && currentState == LifecycleState.OnStart)
            {
                application.SendResume();
            }
            else if (previousState == LifecycleState.OnPause && currentState == LifecycleState.OnStop)
            {
                application.SendSleep();
            }
        }
    }
}
