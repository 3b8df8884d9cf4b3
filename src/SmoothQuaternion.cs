/*
 * Eases a rotation from a start quaternion to a target with Slerp along a HermiteSpline. Current
 * caches each interpolated value in _current and returns that cache once the spline has stopped.
 * The Target setter starts from the cache and, while the spline is still running, composes the new
 * value with the unfinished part of the old target. Start restarts the spline; Reset stops it and
 * returns to the start.
 */
using UnityEngine;

public class SmoothQuaternion
{
    public HermiteSpline _spline;

    Quaternion _target = Quaternion.identity;

    Quaternion _start = Quaternion.identity;

    Quaternion _current = Quaternion.identity;

    public SmoothQuaternion(HermiteSpline spline)
    {
        _spline = spline;
    }

    /// <summary>
    /// Возвращает true, если выполнение завершено.
    /// </summary>
    public bool IsComplete { get { return !_spline.IsActive; } }

    /// <summary>
    /// Получает или задает целевой кватернион.
    /// </summary>
    public Quaternion Target
    {
        get
        {
            return _target;
        }
        set
        {
            _start = _current;
            if (IsComplete)
                _target = value;
            else
                _target = Quaternion.Slerp(Quaternion.identity, _target, 1f - _spline.GetValue()) * value;
        }
    }

    /// <summary>
    /// Возвращает текущий кватернион.
    /// </summary>
    public Quaternion Current
    {
        get
        {
            if (IsComplete)
                return _current;
            else
                _current = Quaternion.Slerp(_start, _target, _spline.GetValue());
            return _current;
        }
        set
        {
            _start = value;
            _current = value;
        }
    }

    /// <summary>
    /// Начинает выполнение заново.
    /// </summary>
    public void Start()
    {
        _spline.Change();
    }

    /// <summary>
    /// Сбрасывает выполнение
    /// </summary>
    public void Reset()
    {
        _current = _start;
        _spline.Reset();
    }
}
