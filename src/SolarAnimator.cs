/*
 * Builds legacy Animation clips at runtime and plays them on this object's Animation component.
 * The clips drive the camera on CameraManager, planet sizes and orbits on Planet, and material
 * alpha. Each method samples the current values from SolarSystem, keys curves from those values to
 * targets and adds AnimationEvents. The events call back into ViewModeMiddle, which switches the
 * view state halfway, and StopAnimation, which snaps to the final frame and stops. Info and orrery
 * clips share layer 1, while camera-info and demo-text clips use layer 3.
 */
using UnityEngine;

public class SolarAnimator : MonoBehaviour {
    
    // fade the DemoText in, hold it and fade it out again
    public void DemoTextShow() {
        // Alpha rises from 0 to 0.8 over the first second, holds until 9 s, falls to 0 at 10 s and
        // stays 0 until 60 s. No StopAnimation event is added, so ClampForever keeps the state
        // parked on its last frame.
        var clip = new AnimationClip();
        var curve = new AnimationCurve(new []{new Keyframe(0,0,0,0), 
                                              new Keyframe(1, 0.8f,0,0),
                                              new Keyframe(9, 0.8f,0,0),
                                              new Keyframe(10, 0,0,0),
                                              new Keyframe(60, 0,0,0)
        });
        // Animates the alpha channel of the _Color of the material on the child at relative path
        // DemoText.
        clip.SetCurve("DemoText",typeof(Material), "_Color.a",curve);
        PlayAnimation("demo_text_show", 3, clip, WrapMode.ClampForever);
    }
    
    /// <summary>
    /// Same registration as PlayAnimation, except the wrap mode is always Loop.
    /// </summary>
    private void PlayAnimationLoop(string animationName, int layer, AnimationClip clip){
        animation.AddClip(clip, animationName);
        AnimationState state = animation[animationName];
        state.layer = layer;
        state.wrapMode =  WrapMode.Loop;
        animation.Play(animationName);
    }
    
    /// <summary>
    /// The clip only eases AnimatedDistance from 0 to 1 over 2 s, and the distance itself is handed
    /// over beforehand through PrepareForInfoAnimation. The prepare call therefore happens before
    /// the clip starts.
    /// </summary>
    public void CameraInfoAnimation(SolarSystem ss, float toDistance){
        var timeStart = 0f;
        // An int, which converts implicitly in the Keyframe and event time arithmetic, so the
        // event lands at 2.1 s.
        var timeEnd   = 2;
        
        var clip = new AnimationClip();
        var curve = new AnimationCurve(
            new Keyframe(timeStart, 0, 0, 0),
            new Keyframe(timeEnd, 1, 0, 0)
            );
        
        ss.SolarCameraManager.PrepareForInfoAnimation(toDistance);
        clip.SetCurve("/CameraManager", typeof(CameraManager), "AnimatedDistance", curve);

        var animationName = "info_camera_state";
        // Fires 0.1 s after the last key, so the curve has already reached 1 when StopAnimation
        // samples the final frame and stops the state.
        AddEvent(clip, timeEnd + 0.1f, "StopAnimation", animationName);
        
        PlayAnimation(animationName, 3, clip, WrapMode.ClampForever);
    }
    
    public void InfoAnimation(SolarSystem ss, bool appear){
        //approx angle
        float fromAlpha;
        // On appear, the target heading comes from the horizontal direction from the planet to the
        // sun. It uses Atan2(x, z), negated and offset by PI/5, and the result goes through
        // CircleRemainder. On disappear, the heading saved before the info view is restored.
        if(appear){
            var v = ss.sun.LastPosition - ss.SelectedPlanet.LastPosition;
            fromAlpha = Evrerel.Lib.MathEx.CircleRemainder(-Mathf.Atan2(v.x, v.z) - (Mathf.PI/5));
        }
        else
            fromAlpha = ss.SolarCameraManager.PreviousAlpha;
        
        var toAlpha = Evrerel.Lib.MathEx.CircleRemainder(ss.SolarCameraManager.Alpha);
        // The target angle is passed through Mathfx.FindNearestAngle against the wrapped current
        // alpha before it is used as the curve's end value.
        fromAlpha = Mathfx.FindNearestAngle(toAlpha, Evrerel.Lib.MathEx.CircleRemainder(fromAlpha));

        var fromTheta = ss.SolarCameraManager.Theta;
        // Appearing flattens the camera elevation to 0.05, and disappearing restores the saved
        // elevation.
        var toTheta   = appear ? 0.05f : ss.SolarCameraManager.PreviousTheta;
        
        var timeStart = 0f;
        var timeEnd   = 2f;
        
        var fromUp = ss.SolarCameraManager.MainUp;
        var toUp   = (appear ? Vector3.up : ss.SolarCameraManager.PreviousUp);
        
        // The on-screen size requested for the planet is 1 with an external texture and 0.8
        // otherwise.
        var multFactor = ExternalScreenManager.HasExternalTexture ? 1f : 0.8f;
        
        var clip = new AnimationClip();
        var curve = new AnimationCurve(
                    new Keyframe(timeStart, 0, 0, 0),
                    new Keyframe(timeEnd, 1, 0, 0)
                    );
        
        // Despite its name, this value is a camera distance. It is computed from the screen-size
        // factor when appearing, or is the saved previous distance when disappearing.
        var planetRadius = appear ? SolarSystem.Instance.SolarCameraManager.GetDistanceToObjectByScreenSize(multFactor, ss.SelectedPlanet.Radius) 
                                    : ss.SolarCameraManager.PreviousDistance;
            
        ss.SolarCameraManager.PrepareForInfoAnimation(planetRadius);
        clip.SetCurve("/CameraManager", typeof(CameraManager), "AnimatedDistance", curve);
        
        // The curve starts at toAlpha, which holds the camera's current Alpha, and ends at
        // fromAlpha, which holds the computed target. The camera therefore starts where it is
        // without a jump.
        clip.SetCurve("/CameraManager", typeof(CameraManager), "Alpha", AnimationCurve.EaseInOut(timeStart, toAlpha,  timeEnd, fromAlpha));
        clip.SetCurve("/CameraManager", typeof(CameraManager), "Theta", AnimationCurve.EaseInOut(timeStart, fromTheta,  timeEnd, toTheta));
        
        // The x, y and z components of the up vector are eased independently from fromUp to toUp.
        clip.SetCurve("/CameraManager", typeof(CameraManager), "MainUp.x", AnimationCurve.EaseInOut(timeStart, fromUp.x,  timeEnd, toUp.x));
        clip.SetCurve("/CameraManager", typeof(CameraManager), "MainUp.y", AnimationCurve.EaseInOut(timeStart, fromUp.y,  timeEnd, toUp.y));
        clip.SetCurve("/CameraManager", typeof(CameraManager), "MainUp.z", AnimationCurve.EaseInOut(timeStart, fromUp.z,  timeEnd, toUp.z));
        
        // The rotation eases to -5 only when appearing on a tablet, and to 0 in every other case.
        clip.SetCurve("/CameraManager", typeof(CameraManager), "InfoRotation", AnimationCurve.EaseInOut(timeStart, ss.SolarCameraManager.InfoRotation,  timeEnd, appear && Evrerel.Device.IsTablet ? -5f : 0));

        var animationName = appear ? "info_appear_state" : "info_disappear_state";
        AddEvent(clip, timeEnd + 0.1f, "StopAnimation", animationName);
        
        // Plays on layer 1, the same layer as the orrery clips.
        PlayAnimation(animationName, 1, clip, WrapMode.ClampForever);
    }
    
    /// <summary>
    /// Camera distance is keyed in log space on DistanceLn, so the interpolation is geometric. With
    /// zero tangents, going from 10 to 1000 passes ln 100, a distance of 100, at the midpoint.
    /// Planet sizes and orbits change between 2 s and 4 s, after the camera has had 2 s to pull
    /// back.
    /// </summary>
    public void TurnOrreryOn(SolarSystem ss){ 
        var selectedPlanet = ss.SelectedPlanet;
        
        var timeStart = 2.0f;
        var timeEnd   = 4f;
        var clip = new AnimationClip();
        
        var fromCameraDist = ss.SolarCameraManager.Distance;
        // The target distance frames the enlarged radius RealRadius * MultRadius, which
        // AnimatePlanet sets when turning on.
        var toCameraDist = SolarSystem.Instance.SolarCameraManager.GetDistanceToObjectByScreenSize(Planet.TARGET_SCREEN_SIZE, selectedPlanet.RealRadius * selectedPlanet.MultRadius);

        
        // Walks up ParentPlanet until a main planet is found. The chain must reach a planet with
        // IsMainPlanet set.
        var mainPlanet = selectedPlanet;
        while(!mainPlanet.IsMainPlanet)
            mainPlanet = mainPlanet.ParentPlanet;
        
        var curveDistance = new AnimationCurve();
        curveDistance.AddKey(new Keyframe(0, Mathf.Log(fromCameraDist), 0, 0));
        
        // True when the selected body has a parent, and only then is the zoom-out key at 2 s
        // added. Otherwise the curve goes straight from the 0 s key to the 4 s key.
        if(selectedPlanet.ParentPlanet){
            // The starting bound is the distance at which the main planet occupies a screen size
            // of 0.1.
            var radMax = SolarSystem.Instance.SolarCameraManager.GetDistanceToObjectByScreenSize(0.1f, mainPlanet.Radius); 
                
            
            // A planet orbiting the sun frames its own children, and a moon frames its siblings.
            var masterPlanet = selectedPlanet.ParentPlanet == ss.sun ? selectedPlanet : selectedPlanet.ParentPlanet;
            
            // Each child's scaled orbit divided by 0.2 can push the bound outward. For example,
            // OrbitSize 3 and LocalMultiplier 1 give 15 * InverseTangent, and the largest such
            // value wins.
            foreach(var p in masterPlanet.Children)
                radMax = Mathf.Max(radMax, SolarSystem.Instance.SolarCameraManager.InverseTangent  * p.OrbitSize * p.LocalMultiplier/0.2f);//this is for look when there are 0.2 between planets
            
            curveDistance.AddKey(new Keyframe(timeStart, Mathf.Log(radMax), 0, 0));
        }
        
        
        curveDistance.AddKey(new Keyframe(timeEnd, Mathf.Log(toCameraDist), 0, 0));
        
        clip.SetCurve("/CameraManager", typeof(CameraManager), "DistanceLn", curveDistance);
       
        foreach(var p in ss.AllPlanets){
            
            // Every main planet eases to the selected system's BaseGlobalMultiplier.
            if(p.IsMainPlanet)
                clip.SetCurve("planets/"+p.name, typeof(Planet), "GlobalMultiplier", AnimationCurve.EaseInOut(timeStart, p.GlobalMultiplier, timeEnd, mainPlanet.BaseGlobalMultiplier));
            
            // Bodies outside the selected system's main planet and its direct children shrink to
            // 0.
            if(!p.IsMainPlanet && p.ParentPlanet != mainPlanet){
                //for close planets like Saturn for Earth view
                clip.SetCurve("planets/"+p.name, typeof(Planet), "GlobalMultiplier", AnimationCurve.EaseInOut(timeStart, p.GlobalMultiplier, timeEnd, 0));
            }
            
            
            AnimatePlanet(clip, p, true, timeStart, timeEnd);
        }
        
        
        // Fades StereoInfo out over the full 4 s, starting at time 0 rather than timeStart.
        clip.SetCurve("StereoInfo", typeof(Material), "_Color.a", AnimationCurve.EaseInOut(0, 1, timeEnd, 0));
        // At 2 s, ViewModeMiddle switches the state to OrreryMode.
        AddEvent(clip, timeEnd/2, "ViewModeMiddle", "orrery_on_middle");//we need to change double aspect in the middle 
        
        var animationName = "list_planets_appear_state";
        AddEvent(clip, timeEnd + 0.1f, "StopAnimation", animationName);
        
        PlayAnimation(animationName, 1, clip, WrapMode.ClampForever);
    }

    /// <summary>
    /// The order is reversed from TurnOrreryOn: planets return to normal size during 0 to 2 s,
    /// while the camera pulls out to the bound at 2 s and settles on the target at 4 s.
    /// </summary>
    public void TurnOrreryOff(SolarSystem ss){ 
        var selectedPlanet = ss.SelectedPlanet;
        
        var timeStart = 0f;
        var timeEnd   = 2;
        var clip = new AnimationClip();
        
        var fromCameraDist = ss.SolarCameraManager.Distance;
        // Frames the unmultiplied RealRadius, matching the radius AnimatePlanet restores when
        // turning off.
        var toCameraDist = SolarSystem.Instance.SolarCameraManager.GetDistanceToObjectByScreenSize(Planet.TARGET_SCREEN_SIZE, selectedPlanet.RealRadius);
        
        var mainPlanet = selectedPlanet;
        while(!mainPlanet.IsMainPlanet)
            mainPlanet = mainPlanet.ParentPlanet;
        
        var curveDistance = new AnimationCurve();
        curveDistance.AddKey(new Keyframe(timeStart, Mathf.Log(fromCameraDist), 0, 0));
        
        if(selectedPlanet.ParentPlanet){
            var radMax = SolarSystem.Instance.SolarCameraManager.GetDistanceToObjectByScreenSize(0.1f, mainPlanet.Radius); //by default 0.1f is the limit, we can use the radius
            
            
            var masterPlanet = selectedPlanet.ParentPlanet == ss.sun ? selectedPlanet : selectedPlanet.ParentPlanet;

            foreach(var p in masterPlanet.Children)
                radMax = Mathf.Max(radMax, SolarSystem.Instance.SolarCameraManager.InverseTangent  * p.OrbitSize * p.LocalMultiplier/0.2f);//this is for look when there are 0.2 between planets
            
            curveDistance.AddKey(new Keyframe(timeEnd, Mathf.Log(radMax), 0, 0));
        }
        
        // The final key sits at 4 s, after the planet animations have finished at 2 s.
        curveDistance.AddKey(new Keyframe(timeStart + 4, Mathf.Log(toCameraDist), 0, 0));
        
        clip.SetCurve("/CameraManager", typeof(CameraManager), "DistanceLn", curveDistance);
       
        foreach(var p in ss.AllPlanets){
            
            // Main planets start from the selected system's BaseGlobalMultiplier rather than their
            // current value, and return to 1.
            if(p.IsMainPlanet)
                clip.SetCurve("planets/"+p.name, typeof(Planet), "GlobalMultiplier", AnimationCurve.EaseInOut(0, mainPlanet.BaseGlobalMultiplier, timeEnd, 1));
            
            if(!p.IsMainPlanet && p.ParentPlanet != mainPlanet)//for close planets like Saturn for Earth view
                clip.SetCurve("planets/"+p.name, typeof(Planet), "GlobalMultiplier", AnimationCurve.EaseInOut(0, p.GlobalMultiplier, timeEnd, 1));
            
            
            AnimatePlanet(clip, p, false, 0, timeEnd);
            
        }
        
        
        clip.SetCurve("StereoInfo", typeof(Material), "_Color.a", AnimationCurve.EaseInOut(0, 1, timeStart + 4, 0));
        // At 2 s, ViewModeMiddle receives orrery_off_middle and switches to ProportionalMode.
        AddEvent(clip, timeStart + 2, "ViewModeMiddle", "orrery_off_middle");//we need to change double aspect in the middle 
        
        var animationName = "list_planets_disappear_state";
        // Stops at 4.1 s, just after the last distance key and the StereoInfo fade.
        AddEvent(clip, timeStart + 4 + 0.1f, "StopAnimation", animationName);
        
        PlayAnimation(animationName, 1, clip, WrapMode.ClampForever);
    }

    /// <summary>
    /// Registers the clip under animationName, then sets its layer and wrap mode before playing.
    /// Play without a mode stops other states on the same layer, so a new layer-1 clip interrupts a
    /// running one.
    /// </summary>
    public void PlayAnimation(string animationName, int layer, AnimationClip clip, WrapMode mode){
        animation.AddClip(clip, animationName);
        AnimationState state = animation[animationName];
        state.layer = layer;
        state.wrapMode =  mode;
        animation.Play(animationName);
    }
    
    /// <summary>
    /// Any parameter other than orrery_on_middle selects ProportionalMode.
    /// </summary>
    public void ViewModeMiddle(AnimationEvent animEvent){
        if(animEvent.stringParameter == "orrery_on_middle") 
            SolarSystem.Instance.StateInViewModeAnimation = SolarSystem.State.OrreryMode;
        else
            SolarSystem.Instance.StateInViewModeAnimation = SolarSystem.State.ProportionalMode;
    }
    
    /// <summary>
    /// Setting normalizedTime to 1 and sampling applies every curve's end value before the state
    /// stops. Without this, properties would keep whatever the last rendered frame left. For
    /// rotate_planet_in_info, the selected planet's PostRotatePlanet runs afterwards.
    /// </summary>
    public void StopAnimation(AnimationEvent animEvent){
        animation[animEvent.stringParameter].normalizedTime = 1;
        animation.Sample();
        animation.Stop(animEvent.stringParameter);
        if(animEvent.stringParameter == "rotate_planet_in_info"){
            SolarSystem.Instance.SelectedPlanet.PostRotatePlanet();
        }
    }
    
    /// <summary>
    /// Unity invokes the event by functionName on this GameObject at the given clip time and passes
    /// the string along. StopAnimation and ViewModeMiddle rely on that string.
    /// </summary>
    public static void AddEvent(AnimationClip clip, float time, string functionName, string data){
        var animStringEvent = new AnimationEvent();
        animStringEvent.functionName = functionName;
        animStringEvent.stringParameter = data;
        animStringEvent.time = time;
        clip.AddEvent(animStringEvent);
    }
    
    /// <summary>
    /// Turning on eases Radius from RealRadius to RealRadius * MultRadius, for example 1 to 50 with
    /// MultRadius 50, and LocalMultiplier from BaseMultOrbit to MultOrbit. Turning off starts from
    /// the current Radius and from MultOrbit and eases back.
    /// </summary>
    public static void AnimatePlanet(AnimationClip clip, Planet p, bool on, float timeStart, float timeEnd){
        
        clip.SetCurve("planets/"+p.name, typeof(Planet), "Radius", 
            AnimationCurve.EaseInOut(timeStart, on ? p.RealRadius : p.Radius, 
                                        timeEnd,  on ? p.MultRadius * p.RealRadius : p.RealRadius
                                    ));

        
        clip.SetCurve("planets/"+p.name, typeof(Planet), "LocalMultiplier", 
            AnimationCurve.EaseInOut(timeStart, on ? p.BaseMultOrbit : p.MultOrbit, 
                                        timeEnd,  on ? p.MultOrbit : p.BaseMultOrbit
                                    ));
        
        // When turning off, the ring curve starts at time 0 regardless of timeStart.
        if(p.HasRings){
            clip.SetCurve("planets/"+p.name, typeof(Planet), "RingsRadius", 
                    !on ? AnimationCurve.EaseInOut(0, p.RealRingsRadius * p.MultRadius, 
                                                timeEnd, p.RealRingsRadius)
                        : AnimationCurve.EaseInOut(timeStart, p.RealRingsRadius, 
                                                timeEnd, p.RealRingsRadius * p.MultRadius));                                     
        }
    }
    
    /// <summary>
    /// One curve drives all three local scale axes, so the scaling stays uniform.
    /// </summary>
    public static void AnimateScale(AnimationClip clip, string path, AnimationCurve curve){
        clip.SetCurve(path, typeof(Transform), "m_LocalScale.x", curve);
        clip.SetCurve(path, typeof(Transform), "m_LocalScale.y", curve);
        clip.SetCurve(path, typeof(Transform), "m_LocalScale.z", curve);
    }
    
    /// <summary>
    /// Uses the serialized m_LocalPosition names, which legacy clip curves require for Transform
    /// properties.
    /// </summary>
    public static void AnimatePosition(AnimationClip clip, string path, AnimationCurve curveX, AnimationCurve curveY, AnimationCurve curveZ){
        clip.SetCurve(path, typeof(Transform), "m_LocalPosition.x", curveX);
        clip.SetCurve(path, typeof(Transform), "m_LocalPosition.y", curveY);
        clip.SetCurve(path, typeof(Transform), "m_LocalPosition.z", curveZ);
    }
    
    public void OnDestroy(){
    }

    ~SolarAnimator(){
    }
}
