/*
 * Keeps a buffer of positions along a body's orbit, sampled through a spline over the body's
 * position function, and passes a window of it to a GL line renderer as the orbit trail. Uniform
 * mode samples at fixed steps of period/SEGMENTS into an 800-slot buffer. Detailed mode builds a
 * per-period table of adaptive sample times and keeps three periods of samples along with their
 * times. Each frame, CalculateOrbitData runs before UpdateOrbitRenderer: it moves the tail/head
 * window so it ends at the given Julian date. UpdateOrbitVisibility drives a fade state that the
 * color selection and NearestOrbitPoint both read.
 */
using UnityEngine;
using System;
using Evrerel.Space;
using Evrerel.Lib;

public class PlanetTrajectory {

    /// <summary>
    /// Optional; when null, InitOrbitRenderer and UpdateOrbitRenderer do nothing.
    /// </summary>
    public GLLine OrbitRenderer;
    
    //rarely variable
    public int SEGMENTS = 256;
    
    /// <summary>
    /// Set on the first CalculateOrbitData with a nonzero period, as the cross product of two
    /// chords of the trail; it is not normalized, and its sign follows sample order.
    /// </summary>
    public UnityEngine.Vector3 Normal { get; private set; }
    /// <summary>
    /// In uniform mode this is the size of _orbitData. In detailed mode it is the number of base
    /// samples per period, reset by PrepareBaseJD, and every buffer is three times this long.
    /// </summary>
    int _bufferLength = 800;

    IBodyMath _objectMath;

    /// <summary>
    /// Rebuilt by Recalculate; it evaluates GetOriginalPosition, so ObjectMath must be set before
    /// it is used.
    /// </summary>
    Evrerel.Lib.Spline spline;

    /// <summary>
    /// Trail points handed to the renderer; in detailed mode slot i is the position at jdData[i].
    /// </summary>
    Vector3[] _orbitData;
    /// <summary>
    /// Real sampled points at head and tail, saved while those two slots hold the exact current
    /// position and written back at the start of the next update.
    /// </summary>
    Vector3 _realHead;
    Vector3 _realTail;
    
    /// <summary>
    /// Slots of the oldest and newest trail points; the renderer draws tail..head inclusive.
    /// </summary>
    long _indexTail;
    long _indexHead;

    //double-buffer according to orbit step
    long _orbitStart;
    /// <summary>
    /// Uniform mode: _orbitStart is the absolute grid index held in slot 0, and slots from _orbitB0
    /// up to but excluding _orbitB0+_orbitBC hold computed points.
    /// </summary>
    long _orbitB0;
    long _orbitBC;
    double _orbitDrawStep;

    string _objectName;

    /// <summary>
    /// Fade progress in 0..1. _orbitAlphaInvDir is -1 while it moves toward 0, 1 while it moves
    /// toward 1, and 0 when steady.
    /// </summary>
    float _orbitAlphaInv = 1;
    int _orbitAlphaInvDir = 0;

    /// <summary>
    /// Selects fixed-step or adaptive-step sampling; a zero period forces it to true.
    /// </summary>
    bool _hasUniformOrbit = true;

    /// <summary>
    /// Detailed mode allocates nothing here; its arrays are sized on the first
    /// CalculateOrbitDataDetailed, once PrepareBaseJD has counted the samples per period.
    /// </summary>
    public PlanetTrajectory(string name, IBodyMath t, bool simpleOrbit) {
        _objectName = name;
        _hasUniformOrbit = simpleOrbit;
        if (_hasUniformOrbit) {
            SEGMENTS = 256;
            _bufferLength = 800;
            _orbitData = new Vector3[_bufferLength];
        } else {
            SEGMENTS = 256;
            _bufferLength = 3 * SEGMENTS;
        }
        SetBodyMath (t);
    }

    public IBodyMath ObjectMath {
        get {
            return _objectMath;
        }
        // The draw step is derived here because OrbitPeriod reads the new body math; SetBodyMath
        // also calls Recalculate to rebuild the spline.
        set {
            _objectMath = value;
            _orbitDrawStep = OrbitPeriod / SEGMENTS;
        }
    }

    public float OrbitAlphaInv {
        get { return _orbitAlphaInv; }
    }

    public void SetBodyMath(IBodyMath t) { 
        ObjectMath = t;
        Recalculate();
    }

    /// <summary>
    /// Makes the next CalculateOrbitData rebuild its buffers from scratch and compute Normal.
    /// </summary>
    bool _firstCall = true;
    
    /// <summary>
    /// Resets all window bookkeeping and builds a fresh spline with a step of a sixteenth of a
    /// period; the buffers are refilled on the next CalculateOrbitData.
    /// </summary>
    public void Recalculate() {
        _firstCall = true;
        _indexTail = 0;
        _indexHead = 0;
        _orbitStart = 0;
        _orbitB0 = 0;
        _orbitBC = 0;
        spline = new Evrerel.Lib.Spline();
        spline.CalcVal = new Evrerel.Lib.Spline.CalcValDelegate(GetOriginalPosition);
        spline.Step = OrbitPeriod / 16.0;
        spline.GetName = delegate() {
            return _objectName;
        };
    }

    static ColorByte[] _staticColors = CreateStaticColors();

    /// <summary>
    /// Three blocks of 256 colors: opaque, an alpha ramp from 0 to 1, then opaque again.
    /// UpdateOrbitRenderer slides colors_start across them. A 256-point trail read from offset 256
    /// fades from a transparent tail to an opaque head, and one read from 0 or 512 is fully opaque.
    /// </summary>
    static ColorByte[] CreateStaticColors() {
        int polylines = 256;
        ColorByte [] _tmpColors = new ColorByte[polylines * 3];
        for (int i = 0; i != polylines; i++) 
            _tmpColors[i] = new ColorByte(1, 1, 1, 1);
        for (int i = 0; i != polylines; i++)
            _tmpColors[polylines + i] = new ColorByte(1, 1, 1, ((i) / ((float)(polylines - 1))));
        for (int i = 0; i != polylines; i++) 
            _tmpColors[polylines * 2 + i] = new ColorByte(1, 1, 1, 1);
        return _tmpColors;
    }


    /// <summary>
    /// Fractions of one period, starting at 0, at which detailed mode samples; the same pattern
    /// repeats every period.
    /// </summary>
    double[] jdBase;

    /// <summary>
    /// Static scratch for PrepareBaseJD, shared by all instances, with room for 1000 sample times.
    /// </summary>
    static double[] jdtmp = new double[1000];
    static double JDSTART = Evrerel.Space.Planets.Celestia.Astronomy.J2000; // 01.01.2000 12:00:00

    /// <summary>
    /// Binary search over the ascending jdData that returns the indices bracketing jd. It returns
    /// -1/0 before the first entry and d-1/d after the last. For example, with {0,1,2,3}, jd 1.5
    /// gives 1 and 2, and jd 2 gives 2 and 2 because an exact hit at right also moves left.
    /// </summary>
    void FindJDBorders(double jd, out int left, out int right) {
        int d = jdData.Length;
        if (jd < jdData[0]) {
            left = -1;
            right = 0;
            return;
        } else if (jd > jdData[d - 1]) {
            left = d - 1;
            right = d;
            return;
        } else {
            left = 0;
            right = d - 1;
            do {
                int c = (left + right) / 2;
                if (jdData[c] < jd)
                    left = c; else
                    right = c;
            } while (right - left > 1);
            if (jdData[right] == jd)
                left = right;
        }
    }
    int GetJDLeftBorder(double jd) {
        int left = 0, right = 0;
        FindJDBorders(jd, out left, out right);
        return left;
    }
    int GetJDRightBorder(double jd) {
        int left = 0, right = 0;
        FindJDBorders(jd, out left, out right);
        return right;
    }

    /// <summary>
    /// Halves the step until the midpoint of the chord from curPos deviates from the true midpoint
    /// by less than 0.5% of the midpoint's length, then returns that midpoint, half the last tested
    /// step ahead. For example, with step P/32 accepted at once, newJD = curJD + P/64.
    /// </summary>
    void PrepareSimpleNextPoint(Vector3 curPos, double curJD, double stepJD, out Vector3 newPos, out double newJD) {
        Vector3 p1 = curPos;
        Vector3 p2 = spline.GetValue(curJD + stepJD);
        Vector3 p3 = spline.GetValue(curJD + stepJD / 2);
        do {
            Vector3 pavg = (p1 + p2) / 2;
            float err = (pavg - p3).magnitude / (p3.magnitude + 1e-5f);
            p2 = p3;
            stepJD /= 2;
            if (err < 0.005f) { //~0.5%
                newPos = p2;
                newJD = curJD + stepJD;
                break;
            }
            p3 = spline.GetValue(curJD + stepJD / 2);
        } while (true);
    }

    /// <summary>
    /// Walks one period from J2000 with adaptive steps, so sample times crowd where the path bends,
    /// and stores them as fractions of the period. The walk stops at the first time past J2000+P,
    /// and _bufferLength keeps s-1 of the collected times.
    /// </summary>
    void PrepareBaseJD() { 
        int s = 0;
        double jdO = JDSTART;
        double jdB = jdO + OrbitPeriod;
        Vector3 curPos = spline.GetValue(jdO);
        jdtmp[0] = jdO;
        Vector3 newPos;
        double step = OrbitPeriod / 32;
        do {
            s++;
            PrepareSimpleNextPoint(curPos, jdtmp[s - 1], step, out newPos, out jdtmp[s]);
            if (jdtmp[s] > jdB)
                break;
            curPos = newPos;
        } while (true);
        _bufferLength = s - 1;
        jdBase = new double[_bufferLength];
        for (int i = 0; i < _bufferLength; i++)
            jdBase[i] = (jdtmp[i] - jdO) / OrbitPeriod;
    }

    /// <summary>
    /// Linear scan for the last base sample whose fraction is at most disp. It returns -1 below the
    /// first entry and _bufferLength-1 above all of them; for example, {0, 0.1, 0.3} with 0.2 gives
    /// 1.
    /// </summary>
    int FindDispInJDBase(double disp) {
        int i = 0;
        for (; i < _bufferLength; i++) {
            if (disp < jdBase[i])
                break;
        }
        i--;
        return i;
    }

    /// <summary>
    /// Exact lookup with a 1e-6 tolerance, for times that are already base samples; returns
    /// _bufferLength when nothing matches.
    /// </summary>
    int FindAccDispInJDBase(double disp) {
        int i = 0;
        for (; i < _bufferLength; i++)
        {
            if (Math.Abs(disp - jdBase[i]) < 1e-6)
                break;
        }
        return i;
    }

    /// <summary>
    /// Fills slots index1..index2 by walking the base table from (period, step), wrapping step to 0
    /// and adding 1 to period at _bufferLength, so consecutive slots hold consecutive samples.
    /// </summary>
    void RecalcOrbitData(int index1, int index2, long period, int step) {
        for (int i = index1; i <= index2; i++) {
            if (step == _bufferLength) {
                step = 0;
                period++;
            }
            if (step >= jdBase.Length || step < 0) {
                Debug.Log("Shit happens again: " + step + " " + jdBase.Length);
            }
            // Whole periods plus the base fraction, scaled to days and offset from J2000.
            jdData[i] = (period + jdBase[step]) * OrbitPeriod + JDSTART;
            _orbitData[i] = spline.GetValue(jdData[i]);
            step++;
        }
    }

    /// <summary>
    /// Refills the whole buffer starting at the base sample at or before jd1.
    /// </summary>
    void RecalcOrbitData(double jd1, double jd2, double jd) {
        jd1 -= JDSTART;
        jd2 -= JDSTART;
        long period = (long)Math.Floor(jd1 / OrbitPeriod);
        double disp = (jd1 - period * OrbitPeriod) / OrbitPeriod;
        int step = FindDispInJDBase(disp);
        RecalcOrbitData(0, jdData.Length - 1, period, step);
    }

    /// <summary>
    /// Alpha depends on age relative to the head: 255 at e, falling linearly to 0 one period back,
    /// so a point half a period old gets 127. During a show (-1) or hide (1), points on one side of
    /// dif are forced opaque; dif moves with _orbitAlphaInv and the slider direction.
    /// </summary>
    void RecalcColors(int b, int e) {
        if (_firstCall)
            return;
        long dif = _indexHead;
        if (_orbitAlphaInvDir != 0) {
            if (TimeMachineManager.SliderSpeed > 0) {
                dif = _indexHead - (int)(_orbitAlphaInv * _bufferLength);
            } else  dif = _indexHead - (int)((1 - _orbitAlphaInv) * _bufferLength);
        }

        for (int i = e; i >= b; i--) {
            byte alpha = (byte)(Mathf.Clamp01((float)(1 - ((jdData[e] - jdData[i]) / (OrbitPeriod)))) * 255);
            if (_orbitAlphaInvDir == -1) { //show
                if (TimeMachineManager.SliderSpeed > 0) {
                    if (i <= dif)
                        alpha = 255; 
                } else {
                    if (i >= dif)
                        alpha = 255; 
                }
            } else if (_orbitAlphaInvDir == 1) { //hide
                if (i > dif)
                    alpha = 255;
            }
            colors[i].a = alpha;
        }
    }
    
    ColorByte[] colors;

    /// <summary>
    /// Signed count of base samples from (p1,s1) to (p2,s2). For example, with _bufferLength 100,
    /// going from (3,90) to (4,10) gives 100 + (-80) = 20.
    /// </summary>
    long DistanceBetween(long p1, int s1, long p2, int s2) {
        long val = 0;
        val += (p2 - p1) * _bufferLength;
        val += s2 - s1;
        return val;
    }

    /// <summary>
    /// Splits a jd that is itself a base sample into its period and exact step. A fraction past the
    /// last base entry, caused by rounding near a period boundary, is moved into the next period.
    /// </summary>
    void CalculateStepAndPeriod(double jd, out long period, out int step) {
        double temp = (jd - JDSTART) / OrbitPeriod;
        period = (long)Math.Floor(temp);
        double disp = 0;
        do {
            disp = (jd - JDSTART - period * OrbitPeriod) / OrbitPeriod;
            if (disp > jdBase[jdBase.Length - 1] + 1e-8) {
                disp--;
                period++;
            } else {
                step = FindAccDispInJDBase(disp);
                if (step < 0 || step >= _bufferLength)
                    Debug.Log("Shit happens 2: " + disp);
                break;
            }
        } while (true);
    }

    /// <summary>
    /// Keeps three periods of samples, [jd-2P, jd+P] after a rebuild. The head is the first sample
    /// at or after jd, and the tail is the first sample at or after one period before the head's
    /// time.
    /// </summary>
    void CalculateOrbitDataDetailed(double jd) {
        int delta = 2;
        if (_firstCall) {
            PrepareBaseJD();
            jdData = new double[3 * _bufferLength];
            _orbitData = new Vector3[3 * _bufferLength];
            colors = new ColorByte[3 * _bufferLength];
            for (int i = 0; i < colors.Length; i ++) {
                colors[i] = new ColorByte(Color.white);
            }
            RecalcOrbitData(jd - delta * OrbitPeriod, jd + OrbitPeriod, jd);
            _indexHead = GetJDRightBorder(jd);
            _indexTail = GetJDRightBorder(jd - OrbitPeriod);
        } else {
            // Undoes the previous call's exact-position overwrite before any lookup or shift reads
            // these slots.
            _orbitData[_indexHead] = _realHead;
            _orbitData[_indexTail] = _realTail;
            // The needed period still lies inside the buffer, so only the indices move.
            if (jd - OrbitPeriod >= jdData[0] && jd <= jdData[jdData.Length - 1]) {
                _indexHead = GetJDRightBorder(jd);
                _indexTail = GetJDRightBorder(jdData[_indexHead] - OrbitPeriod);
            } else {
                int left1 = 0, right1 = 0, left2 = 0, right2 = 0;
                FindJDBorders(jd - delta * OrbitPeriod, out left1, out right1);
                FindJDBorders(jd + OrbitPeriod, out left2, out right2);
                // left2 == -1 means the new range ends before the buffer and right1 == length
                // means it starts after it; with no overlap, everything is refilled.
                if (left2 == -1 || right1 == jdData.Length) {
                    RecalcOrbitData(jd - delta * OrbitPeriod, jd + OrbitPeriod, jd);
                } else {
                    // Keeps the old samples in oldIntervalLeft..oldIntervalRight and slides them
                    // so the buffer again starts at the grid point at or before jd-2P. Only the
                    // gaps on either side are recomputed: len1 counts the new samples ahead of the
                    // kept run, and len2 is the kept run's length.
                    int oldIntervalLeft = System.Math.Max(0, left1);
                    int oldIntervalRight = System.Math.Min(jdData.Length - 1, right2);

                    double jd1 = jd - delta * OrbitPeriod;
                    double jd3 = jdData[oldIntervalLeft];
                    double jd4 = jdData[oldIntervalRight];
                    long p1, p2;
                    int s1, s2;
                    long period = (long)Math.Floor((jd1 - JDSTART) / OrbitPeriod);
                    double disp1 = (jd1 - JDSTART - period * OrbitPeriod) / OrbitPeriod;
                    int step1 = FindDispInJDBase(disp1);
                    CalculateStepAndPeriod(jd3, out p1, out s1);
                    CalculateStepAndPeriod(jd4, out p2, out s2);

                    
                    long len1 = DistanceBetween(period, step1, p1, s1);
                    long len2 = DistanceBetween(p1, s1, p2, s2) + 1;
                    if (len2 != oldIntervalRight - oldIntervalLeft + 1)
                        Debug.Log("Shit happens 1");
                    
                    long intervalLeft = 0;
                    long intervalOldLeftBoundary = len1;
                    long intervalLeftBoundary = len1 + len2;
                    // Clamped so the slid run stays inside the buffer; Array.Copy handles
                    // overlapping source and destination within one array.
                    long ld1 = Math.Min(jdData.Length - intervalOldLeftBoundary, len2);
                    Array.Copy(_orbitData, oldIntervalLeft, _orbitData, intervalOldLeftBoundary, ld1);
                    Array.Copy(jdData, oldIntervalLeft, jdData, intervalOldLeftBoundary, ld1);

                    // Fills the slots before the kept run from the start grid point, then the
                    // slots after it from the sample following the kept run's last one.
                    RecalcOrbitData((int)intervalLeft, (int)(intervalOldLeftBoundary - 1), period, step1);
                    RecalcOrbitData((int)intervalLeftBoundary, (jdData.Length - 1), p2, s2 + 1);
                    _indexHead = GetJDRightBorder(jd);
                    

                    _indexTail = GetJDRightBorder(jdData[_indexHead] - OrbitPeriod);
                    if (_indexHead < 0 || _indexHead >= jdData.Length)
                        Debug.Log("Great shit happened");
                }
            }
        }

        _realHead = _orbitData[_indexHead];
        _realTail = _orbitData[_indexTail];

        // Both ends take the exact position at jd so the drawn loop closes on the body.
        _orbitData[_indexHead] = _orbitData[_indexTail] = spline.GetValue(jd);
    }

    /// <summary>
    /// Uses a fixed grid of step P/SEGMENTS counted from jd 0; the trail is grid points c0..c,
    /// which is SEGMENTS points. When that window leaves the buffer, the buffer is recentred so c0
    /// lands at slot (_bufferLength-SEGMENTS)/2, and computed points that overlap the new window
    /// are moved there. For example, with P 256 and jd 1000 on the first call: c is 1000, c0 is
    /// 745, _orbitStart is 473, and the window occupies slots 272..527.
    /// </summary>
    void CalculateOrbitDataStandart(double jd) {
        long c = (long)Math.Floor(jd / _orbitDrawStep);
        long c0 = c - SEGMENTS + 1;
        long d0 = c0 - _orbitStart;
        long d1 = c - _orbitStart;

        _orbitData[_indexTail] = _realTail;
        _orbitData[_indexHead] = _realHead;

        if (d0 < 0 || d1 >= _bufferLength) {
            long oldOrbitStart = _orbitStart;
            long oldB0 = _orbitB0;
            long oldBEnd = _orbitB0 + _orbitBC;
            long intervalB0 = (_bufferLength - SEGMENTS) / 2;
            long intervalBEnd = intervalB0 + SEGMENTS;
            long dif = c0 - intervalB0;
            long oldIntervalB0 = oldB0 + oldOrbitStart - dif;
            long oldIntervalBEnd = oldBEnd + oldOrbitStart - dif;
            long bintervalB0 = Math.Max(intervalB0, oldIntervalB0);
            long bintervalBEnd = Math.Min(intervalBEnd, oldIntervalBEnd);
            if (bintervalBEnd > bintervalB0) {
                Array.Copy(_orbitData, bintervalB0 - (oldOrbitStart - dif), _orbitData, bintervalB0, bintervalBEnd - bintervalB0);
                _orbitB0 = bintervalB0;
                _orbitBC = bintervalBEnd - bintervalB0;
            } else {
                _orbitB0 = (_bufferLength - SEGMENTS) / 2;
                _orbitBC = 0;
            }
             
            _orbitStart = dif;
            d0 = c0 - _orbitStart;
            d1 = c - _orbitStart;
        }

        // Grows the computed range downward, then upward, so only grid points not yet computed are
        // evaluated on the spline.
        while (_orbitB0 > d0) {
            _orbitB0--;
            _orbitData[_orbitB0] = spline.GetValue((_orbitStart + _orbitB0) * _orbitDrawStep);
        }
        while (_orbitB0 + _orbitBC <= d1) {
            _orbitData[_orbitB0 + _orbitBC] = spline.GetValue((_orbitStart + _orbitB0 + _orbitBC) * _orbitDrawStep);
            _orbitBC++;
        }
        _indexTail = d0;
        _indexHead = d1;
        _realTail = _orbitData[_indexTail];
        _realHead = _orbitData[_indexHead];
        _orbitData[_indexTail] = _orbitData[_indexHead] = spline.GetValue(jd);
    }

    /// <summary>
    /// For a zero period, stores a single point at the position for jd 0 and sets the fade state to
    /// -1, so CalculateOrbitData returns at once from then on.
    /// </summary>
    void CalculateOrbitSimple() {
        _firstCall = false;
        _hasUniformOrbit = true;
        _orbitAlphaInvDir = -1;
        _bufferLength = 1;
        _orbitData = new Vector3[_bufferLength];
        _orbitData[0] = GetOriginalPosition(0);
        _indexHead = 0;
        SEGMENTS = 0;
    }

    public void CalculateOrbitData(double jd) {
        if (!_firstCall && _orbitAlphaInvDir == -1)
            return; // thought that without transition the planet does not move

        if (OrbitPeriod == 0) {
            CalculateOrbitSimple();
            return;
        }

        if (_hasUniformOrbit)
            CalculateOrbitDataStandart(jd);
        else
            CalculateOrbitDataDetailed(jd);

        InitOrbitRenderer();

        if (_firstCall) {
            // segment is tail minus head, so the chosen points lie a third and two thirds of the
            // way from head back to tail; head 527 and tail 272 give 442 and 357.
            long segment = _indexTail - _indexHead;
            Vector3 v1 = _orbitData[_indexHead];
            Vector3 v2 = _orbitData[_indexHead + segment / 3];
            Vector3 v3 = _orbitData[_indexHead + 2 * segment / 3];
            Normal = Vector3.Cross(v2 - v1, v3 - v1);
        }
        _firstCall = false;
    }

    /// <summary>
    /// per &gt; 1 means more than one orbit per second of playback. Direction changes only at the
    /// ends of the fade: fast at 1 starts a show toward 0, slow at 0 starts a hide toward 1, and
    /// slow at 1 settles to 0. In every other case the current fade continues.
    /// </summary>
    public void UpdateOrbitVisibility(double jdPerSecond) {
        if (OrbitPeriod == 0)
            return;
        float per = Mathf.Abs((float)(jdPerSecond / OrbitPeriod));
        bool day = per > 1.0f;
        if (!day && _orbitAlphaInv == 0.0f)
            _orbitAlphaInvDir = 1;
        else if (!day && _orbitAlphaInv == 1.0f)
            _orbitAlphaInvDir = 0;
        else if (day && _orbitAlphaInv == 1.0f)
            _orbitAlphaInvDir = -1;
        if (_orbitAlphaInvDir == -1) { //increase
            MathEx.go_to(ref _orbitAlphaInv, 0, Time.deltaTime);
        }
        if (_orbitAlphaInvDir == 1) { // decrease
            MathEx.go_to(ref _orbitAlphaInv, 1, 2.0f * Time.deltaTime);
        }
    }

    public Vector3 GetSplinedPosition(double jd) {
        return spline.GetValue(jd);
    }

    public Vector3 GetOriginalPosition(double jd) {
        return (Vector3)ObjectMath.GetPosition(jd);
    }

    public Vector3 GetPositionInNearestFuture(double jd) {
        return spline.GetValue(jd + OrbitPeriod / 100);
    }

    /// <summary>
    /// Returns zero before the first update. During a show, it returns the point at the fade's
    /// progress along the trail, measured from the tail or head depending on slider direction;
    /// otherwise it returns the head, which holds the exact current position.
    /// </summary>
    public Vector3 NearestOrbitPoint {
        get { 
            if (_firstCall)
                return Vector3.zero;
            if (_hasUniformOrbit) {
                if (_orbitAlphaInvDir == -1) {
                    if (TimeMachineManager.SliderSpeed > 0)
                        return _orbitData[_indexTail + (long)((_indexHead - _indexTail) * (1 - _orbitAlphaInv))];
                    else
                        return _orbitData[_indexTail + (long)((_indexHead - _indexTail) * _orbitAlphaInv)];
                } else
                    return _orbitData[_indexHead];
            } else {
                if (_orbitAlphaInvDir == -1) {
                    if (TimeMachineManager.SliderSpeed > 0)
                        return _orbitData[_indexHead - (int)(_orbitAlphaInv * _bufferLength)];
                    else
                        return _orbitData[_indexHead - (int)((1 - _orbitAlphaInv) * _bufferLength)];
                } else return _orbitData[_indexHead];
            }
        }
    }

    public bool IsValid(double jd) {
        return ObjectMath.Validate(jd);
    }

    public double OrbitPeriod {
        get {
            return ObjectMath.GetOrbitPeriod();
        }
    }

    public float OrbitSize {
        get {
            return (float)ObjectMath.GetOrbitSize();
        }
    }
    public double RotationPeriod { 
        get { 
            return ObjectMath.GetRotationPeriod();
        }
    }

    /// <summary>
    /// Multiplies the spin by the equator orientation and passes the product to Mathfx; bodies
    /// without rotation get identity.
    /// </summary>
    public Quaternion GetLocalRotation(double jd) {
        if (ObjectMath.HasRotation()) {
            Quaternion spinOrientation = (Quaternion)ObjectMath.GetEquatorOrientation(jd);
            Quaternion spinRotation = (Quaternion)ObjectMath.GetSpin(jd);
            return Mathfx.Rh2LhAndConjugate(spinRotation * spinOrientation);
        } else
            return Quaternion.identity;
    }

    /// <summary>
    /// Detailed mode gives the renderer its own per-point colors; uniform mode gives it the shared
    /// static table.
    /// </summary>
    public void InitOrbitRenderer() {            
        if (OrbitRenderer != null) {
            if (!_hasUniformOrbit) {
                OrbitRenderer.data = _orbitData;
                OrbitRenderer.colors = colors;
            } else {
                OrbitRenderer.data = _orbitData;
                OrbitRenderer.colors = _staticColors;
            }
        }
    }

    /// <summary>
    /// Detailed mode aligns colors_start with the trail start and recolors tail..head on every
    /// call. Uniform mode reads from offset 256 for a steady fading trail, slides toward 0 (opaque)
    /// while showing, and moves from 512 toward 256 while hiding. A zero initialVisibility draws
    /// nothing.
    /// </summary>
    public void UpdateOrbitRenderer(float initialVisibility) {
        if (OrbitRenderer == null)
            return;

        if (!_hasUniformOrbit) {
            OrbitRenderer.colors_start = (int)_indexTail;
            OrbitRenderer.start = _indexTail;
            RecalcColors((int)_indexTail, (int)_indexHead);
            OrbitRenderer.count = initialVisibility != 0 ? (_indexHead - _indexTail) + 1 : 0;
        } else {
            OrbitRenderer.start = _indexTail;
            OrbitRenderer.count = initialVisibility != 0 ? (_indexHead - _indexTail) + 1 : 0;
            if (_orbitAlphaInvDir == 0) {
                OrbitRenderer.colors_start = SEGMENTS;
            } else if (_orbitAlphaInvDir == -1) { //increase
                OrbitRenderer.colors_start = (int)((SEGMENTS) * _orbitAlphaInv);
            } else if (_orbitAlphaInvDir == 1) { // decrease
                OrbitRenderer.colors_start = SEGMENTS + (int)((SEGMENTS) * (1.0f - _orbitAlphaInv));
            }
        }
    }
    /// <summary>
    /// Sample times matching _orbitData slot for slot in detailed mode; they are ascending, which
    /// FindJDBorders relies on.
    /// </summary>
    double[] jdData;

    int lastDataIndex = 0;

    long _borderLeft;
    long _borderRight;
}
