using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Interpolates the camera frame provided by multiple camera providers
/// and applies constraints, and then applies the current view to the
/// camera attached to this object.
/// </summary>
public class CameraController : MonoBehaviour
{
    /// <summary>
    /// A list of constraints to apply after all camera providers
    /// have been blended together.
    /// </summary>
    [SerializeField]
    private CameraConstraint[] m_constraints;

    /// <summary>
    /// The default speed of the camera. Used when changing between camera providers
    /// without specifying a custom transition.
    /// </summary>
    [SerializeField]
    private float m_defaultSpeed = 1;

    /// <summary>
    /// The minimum time allowed for a default transition between camera providers.
    /// </summary>
    [SerializeField]
    private float m_minInterpTime = 500 / 1000.0f;

    /// <summary>
    /// The maximum time allowed for a default transition between camera providers.
    /// </summary>
    [SerializeField]
    private float m_maxInterpTime = 1500 / 1000.0f;

    /// <summary>
    /// The writable camera frame that tracks the active providers output
    /// and the transition between its providers if they are in a transition.
    /// </summary>
    private CameraFrame m_lastView = null;

    /// <summary>
    /// Temporary camera frame reused every loop.
    /// </summary>
    private CameraFrame m_tempFrame = null;

    /// <summary>
    /// The list of providers actively being evaluated.
    /// </summary>
    public List<FrameInstance> m_providers = null;

    /// <summary>
    /// An object representing an instance of a camera provider.
    /// </summary>
    public class FrameInstance
    {
        /// <summary>
        /// The frame provider.
        /// </summary>
        public ICameraFrame m_frame = null;

        /// <summary>
        /// Custom transition to use when transitioning to the provider.
        /// </summary>
        public Transition m_transition = null;

        /// <summary>
        /// The current time of the interpolation in seconds.
        /// </summary>
        public float m_timer = 0;

        /// <summary>
        /// Linear time of the interpolation between 0 and 1.
        /// </summary>
        public float m_t0 = 0;

        /// <summary>
        /// Smoothed time of the interpolation between 0 and 1.
        /// </summary>
        public float m_t1 = 0;

        /// <summary>
        /// The time in seconds to interpolation to the provider.
        /// </summary>
        public float m_interpTime = 0.5f;

        /// <summary>
        /// The mode of interpolation - linear or smooth.
        /// </summary>
        public TransitionMethod m_method = CameraController.TransitionMethod.Smooth;

        /// <summary>
        /// Update the instance based on the game time.
        /// </summary>
        public float Update(float deltaT)
        {
            // Only the newest instance gets a real deltaT. Older instances get 0, so their timers
            // stay frozen while a newer transition runs.
            m_timer += deltaT;
            // A zero or negative InterpTime jumps straight to t = 1 and avoids dividing by zero.
            if (InterpTime > 0)
                m_t0 = Mathf.Clamp01(m_timer / InterpTime);
            else
                m_t0 = 1;
            // SmoothStep eases at both ends. For example, m_t0 = 0.25 gives about 0.156.
            m_t1 = Mathf.SmoothStep(0, 1, m_t0);
            return (m_method == CameraController.TransitionMethod.Smooth) ? m_t1 : m_t0;
        }

        /// <summary>
        /// Calculates the total interpolation time of the instance.
        /// </summary>
        public float InterpTime 
        { 
            get
            {
                // A Transition overrides the plain time, so SetCamera(provider, transition) uses
                // Transition.Time even though it passes 0.
                return m_transition != null ? m_transition.Time : m_interpTime;
            }
        }

        /// <summary>
        /// Evalutes the transition interpolation time of a specified AnimationCurve (if curves are used)
        /// or the default interpolation function (Linear or Smooth).
        /// </summary>
        public float Evaluate(AnimationCurve curve)
        {
            // Curve order: the per-channel curve first, then the shared Curve, then Method. The
            // curve input is always linear m_t0. These accessors dereference m_transition, so they
            // are only valid when one was supplied.
            if (curve != null && curve.keys.Length > 0)
                return curve.Evaluate(m_t0);
            else if (m_transition.Curve != null && m_transition.Curve.length > 0)
                return m_transition.Curve.Evaluate(m_t0);
            else
                return (m_transition.Method == TransitionMethod.Linear) ? m_t0 : m_t1; 
 
        }

        /// <summary>
        /// The lerp time between position values using the transition curves if exists.
        /// </summary>
        public float PosT
        {
            get
            {
                return Evaluate(m_transition.PositionCurve);
            }
        }

        /// <summary>
        /// The lerp time between rotation values using the transition curves if exists.
        /// </summary>
        public float RotT
        {
            get
            {
                return Evaluate(m_transition.RotationCurve);
            }
        }

        /// <summary>
        /// The lerp time between radius values using the transition curves if exists.
        /// </summary>
        public float RadT
        {
            get
            {
                return Evaluate(m_transition.RadiusCurve);
            }
        }

        /// <summary>
        /// The lerp time between target values using the transition curves if exists.
        /// </summary>
        public float TarT
        {
            get
            {
                return Evaluate(m_transition.TargetCurve);
            }
        }

        /// <summary>
        /// The lerp time between offset values using the transition curves if exists.
        /// </summary>
        public float OffT
        {
            get
            {
                return Evaluate(m_transition.OffsetCurve);
            }
        }


        /// <summary>
        /// The lerp time between FOV values using the transition curves if exists.
        /// </summary>
        public float FovT
        {
            get
            {
                return Evaluate(m_transition.FovCurve);
            }
        }
    }

    /// <summary>
    /// Indicates if the controller has finished transitioning.
    /// </summary>
    public bool Finished 
    { 
        get
        {
            // Counts as finished when there is no current instance, or once its timer reaches
            // InterpTime. Older instances are not checked.
            return (m_current == null || m_current.m_timer >= m_current.InterpTime); 
        }
    }

    /// <summary>
    /// The previous frame instance.
    /// </summary>
    FrameInstance m_previous = null;

    /// <summary>
    /// The current frame instance.
    /// </summary>
    FrameInstance m_current = null;


    /// <summary>
    /// The camera component attached to this object.
    /// </summary>
    private Camera m_cameraComponent;

    /// <summary>
    /// The transform component attached to this object.
    /// </summary>
    private Transform m_transformComponent;

    /// <summary>
    /// The current frame instance.
    /// </summary>
    public FrameInstance Current { get { return m_current; } }
    
    /// <summary>
    /// The current camera frame.
    /// </summary>
    public ICameraFrame CurrentFrame { get { return (Current != null) ? Current.m_frame : null; } }

    /// <summary>
    /// The previous camera fame.
    /// </summary>
    public ICameraFrame PreviousFrame { get { return (m_previous != null) ? m_previous.m_frame : null; } }

    /// <summary>
    /// Get or set the list of constraints to apply to the camera after
    /// all camera providers have been evauated.
    /// </summary>
    public CameraConstraint[] Constraints { get { return m_constraints; } set { m_constraints = value; } }

    /// <summary>
    /// Initializes the list of camera provider instances and cache the
    /// needed components.
    /// </summary>
    void Awake()
    {
        m_providers = new List<FrameInstance>();
        m_lastView = new CameraFrame();
        m_tempFrame = new CameraFrame();
        m_cameraComponent = GetComponent<Camera>();
        m_transformComponent = transform;
    }

    /// <summary>
    /// Interpolated to the passed camera provider over a time determined by the distance
    /// between the current camera frame and the new camera frame provider.
    /// </summary>
    public void SetCamera(ICameraFrame provider)
    {
        float time = 0;
        if (m_current != null)
        {
            // Distance is measured from the camera's live transform to provider.Position, not to a
            // target-derived position.
            float dist = (provider.Position - m_transformComponent.position).magnitude;
            // Worked example: 3 units at speed 1 gives 3 s, clamped to 1.5 s. The first camera
            // ever set gets time 0, so it snaps.
            time =  Mathf.Clamp(dist / m_defaultSpeed, m_minInterpTime, m_maxInterpTime);
        }
        SetCamera(provider, time, TransitionMethod.Smooth);
    }
    
    /// <summary>
    /// Interpolates to the passed camera provider over a specified time.
    /// </summary>
    public void SetCamera(ICameraFrame provider, float interpTime)
    {
        SetCamera(provider, interpTime, TransitionMethod.Smooth);
    }

    /// <summary>
    /// Interpolates to the passed camera provider over a specified time using a specified the interpoaltion
    /// method.
    /// </summary>
    /// <param name="provider"></param>
    /// <param name="interpTime"></param>
    /// <param name="method"></param>
    public void SetCamera(ICameraFrame provider, float interpTime, TransitionMethod method)
    {
        SetCamera(provider, interpTime, method, null);
    }

    /// <summary>
    /// Interpolates to the passed camera provider using the specified Transition instance.
    /// </summary>
    /// <param name="provider"></param>
    /// <param name="transition"></param>
    public void SetCamera(ICameraFrame provider, Transition transition)
    {
        SetCamera(provider, 0, TransitionMethod.Smooth, transition);
    }

    /// <summary>
    /// Interpolates to the specified camera provider instance, specifing the direct time, the
    /// interpolation method, or the alternative transition instance.
    /// </summary>
    /// <param name="provider"></param>
    /// <param name="interpTime"></param>
    /// <param name="method"></param>
    /// <param name="transition"></param>
    private void SetCamera(ICameraFrame provider, float interpTime, TransitionMethod method, Transition transition)
    {
        // if the camera is being set to its current provider, but the current provider isn't being finalized,
        // then finalize the camera
        if (provider == CurrentFrame)
        {
            // Re-setting the current provider with no time drops every older instance and applies
            // the view at once. With a positive time the call does nothing.
            if (interpTime <= 0)
            {
                m_providers.RemoveRange(0, m_providers.Count - 1);
                UpdateCamera();
            }
            return;
        }

        if (interpTime > 0)
        {
            // The sound is posted only for timed transitions, judged by interpTime alone. A
            // Transition passed with time 0 is silent even when Transition.Time is positive.
            Fabric.EventManager.Instance.PostEvent("Camera/Swoosh", Fabric.EventAction.PlaySound); 
        }

        // cache the view of the previous provider
        m_lastView.Position = m_transformComponent.position;
        // The live camera pose becomes the starting point of the new blend, so an interrupted
        // transition continues from where the camera is instead of jumping.
        m_lastView.Rotation = m_transformComponent.rotation;
        m_lastView.Fov = m_cameraComponent.fieldOfView;
        // A radius of 0 with no target means the starting view is position-based.
        // CalculateTargetAndRadius derives a radius if the destination has a target.
        m_lastView.Radius = 0;
        m_lastView.Target = null;


        FrameInstance instance = new FrameInstance();
        instance.m_transition = transition;        
        instance.m_interpTime = interpTime;
        instance.m_method = method;
        instance.m_frame = provider;
        instance.m_timer = 0;

        // save the data
        m_providers.Add(instance);

        // cache shizzle
        m_previous = m_current;
        // m_previous only records the last current instance for PreviousFrame. Blending uses the
        // whole m_providers list.
        m_current = instance;

        // if the transition time is immediate, remove all the other providers
        // and update the camera
        if (instance.InterpTime <= 0)
        {
            // Keeps only the newest instance, the one just added.
            m_providers.RemoveRange(0, m_providers.Count - 1);
            UpdateCamera();
        }
    }

    /// <summary>
    /// Update the camera in a late update so it occurs after player movements.
    /// </summary>
    void LateUpdate()
    {
        // Runs in LateUpdate so providers see this frame's movement before the camera is placed.
        UpdateCamera();
    }

    /// <summary>
    /// Evaluate the current host of camera providers and update the cameras position,
    /// look direction and field of view.
    /// </summary>
    public void UpdateCamera()
    {
        if (m_current != null)
        {
            // reset the temp frame for each update
            m_tempFrame.Position = m_lastView.Position;
            // Each update starts again from the cached starting view and folds every instance in
            // order, so the result is not cumulative across frames.
            m_tempFrame.Rotation = m_lastView.Rotation;
            m_tempFrame.Fov = m_lastView.Fov;
            m_tempFrame.Target = m_lastView.Target;
            m_tempFrame.Radius = m_lastView.Radius;

            for (int i = 0; i < m_providers.Count; ++i)
            {
                // update the interpolation value of the camera
                float t = m_providers[i].Update(i < m_providers.Count - 1 ? 0 : Time.deltaTime);
                // A null provider still advances its timer and can still retire older instances;
                // it just contributes no pose.
                if (m_providers[i].m_frame != null)
                {
                    // if there are no custom transitions, or this is the last one to evaluate, evaluate the provider
                    if (m_providers[i].m_transition == null)
                        m_tempFrame.Lerp(m_tempFrame, m_providers[i].m_frame, t);
                    else
                    {
                        // All six channel times are taken from the same m_t0 but can follow
                        // different curves. For example, rotation can finish before position does.
                        float posT = m_providers[i].PosT;
                        float rotT = m_providers[i].RotT;
                        float radT = m_providers[i].RadT;
                        float fovT = m_providers[i].FovT;
                        float offT = m_providers[i].OffT;
                        float tarT = m_providers[i].TarT;
                        m_tempFrame.Lerp(m_tempFrame, m_providers[i].m_frame, posT, radT, rotT, tarT, fovT, offT);
                    }
                }

                // if the transition has completed, destroy the previous providers
                if (t >= 1 && i > 0)
                {
                    // Once instance i completes, everything before it is dropped, so it becomes
                    // index 0. The loop then increments and continues from the next index, so the
                    // finished instance is not blended again this pass.
                    m_providers.RemoveRange(0, i);
                    i = 0;
                }
            }

            // draw them camera instances
            for (int i = 0; i < m_providers.Count; ++i)
                CameraFrame.Draw(m_providers[i].m_frame);
            // Debug lines only show in the Scene view or with gizmos; they do not change the pose.
            CameraFrame.Draw(m_tempFrame);

            UpdateCamera(m_tempFrame);
        }
    }

    /// <summary>
    /// Apply the calculated frame to the camera and then apply the constraints.
    /// </summary>
    /// <param name="frame"></param>
    private void UpdateCamera(CameraFrame frame)
    {
        if (m_cameraComponent != null && frame != null)
        {
            // Position and rotation are set first. LookAt then overrides the rotation when there
            // is a target, keeping the frame's up axis.
            m_transformComponent.position = frame.Position;
            m_transformComponent.rotation = frame.Rotation;
            m_cameraComponent.fieldOfView = frame.Fov;

            if (frame.Target.HasValue)
                m_transformComponent.LookAt(frame.Target.Value, frame.Rotation * Vector3.up);

            if (m_constraints != null)
            {
                // Constraints run after the pose is written, so they see the final transform and
                // can override it.
                foreach (var constraint in m_constraints)
                    constraint.Apply(m_cameraComponent, frame.Target);
            }
        }
    }

    /// <summary>
    /// A class used when creating a custom transition between 2 camera frames.
    /// </summary>
    [System.Serializable]
    public class Transition
    {
        /// <summary>
        /// If the timer used to evaluate the transition will be ignored.
        /// </summary>
        public bool UseRealtime;


        /// <summary>
        /// The time in seconds between the start and end values.
        /// </summary>
        public float Time = 1.0f;

        /// <summary>
        /// The interpolation mode between camera frames if no animation curve is specified.
        /// </summary>
        public TransitionMethod Method;

        /// <summary>
        /// An animaition curve mapping the lerp time in seconds between the x axis [0-1] of the curve
        /// and the lerp time between the data sets.
        /// </summary>
        public AnimationCurve Curve;

        /// <summary>
        /// Animation curve mapping position lerp time.
        /// </summary>
        public AnimationCurve PositionCurve;

        /// <summary>
        /// Animation curve mapping radius lerp time.
        /// </summary>
        public AnimationCurve RadiusCurve;

        /// <summary>
        /// Animation curve mapping rotation lerp time.
        /// </summary>
        public AnimationCurve RotationCurve;

        /// <summary>
        /// Animation curve mapping target lerp time.
        /// </summary>
        public AnimationCurve TargetCurve;

        /// <summary>
        /// Animation curve mapping field of view lerp time.
        /// </summary>
        public AnimationCurve FovCurve;

        /// <summary>
        /// Animation curve mapping offset lerp time.
        /// </summary>
        public AnimationCurve OffsetCurve;
    }

    /// <summary>
    /// Linear uses m_t0 directly; Smooth uses the SmoothStep value m_t1.
    /// </summary>
    public enum TransitionMethod
    {
        Linear,
        Smooth
    }

    void OnGUI()
    {
    }
}
