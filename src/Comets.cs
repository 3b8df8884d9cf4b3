/*
 * Builds four comet bodies once, in the static constructor, which runs before any of the public
 * fields is first read. Each body pairs an elliptical orbit with a rotation model, uses the
 * ecliptic frame and takes the sun as its parent, so every position these bodies report is
 * relative to that parent.
 */
using Evrerel.Lib;
using Evrerel.Space.Planets.Celestia;
using Evrerel.Space.Planets.Celestia.Rotation;

public static class Comets
{
    public static Evrerel.Space.IBodyMath HaleBopp;
    public static Evrerel.Space.IBodyMath Halley;
    public static Evrerel.Space.IBodyMath Borrelly;
    public static Evrerel.Space.IBodyMath IkeyaZhang;

    static Comets()
    {
        // Astronomical unit in kilometres; each orbit's first argument is written in AU and scaled
        // by it, so it is passed in kilometres.
        double AU = 1.495978707e+08;

        HaleBopp = new Evrerel.Space.BodyMath(
            new EllipticalOrbit(AU * 0.914142, 0.995068, 89.43, 282.4707, 130.5887, -0.007, 921671.85, 2450520.5), 
            new UniformRotationModel(0.4779166666666667, 0, Astronomy.J2000, 0, 0),
            Evrerel.Space.BodyMath.EclipticFrame,
            Evrerel.Space.PrimaryPlanets.sun);

        // Halley alone uses a precessing rotation model; the other three comets spin uniformly.
        Halley = new Evrerel.Space.BodyMath(
            new EllipticalOrbit(AU * 0.58597646940800040, 0.967143, 162.26269, 58.420081, 111.332485, 38.384264, 27506.9775, 2449400.5), 
            new PrecessingRotationModel(7, 0, Astronomy.J2000, 66, 0, 3.6525), 
            Evrerel.Space.BodyMath.EclipticFrame,
            Evrerel.Space.PrimaryPlanets.sun);

        Borrelly = new Evrerel.Space.BodyMath(
            new EllipticalOrbit(AU * 1.358204733396, 0.623908, 30.324612, 75.424869, 353.375385, 358.956091, 2506.718055, 2452174.5), 
            new UniformRotationModel(1, 0, Astronomy.J2000, 90, 315), 
            Evrerel.Space.BodyMath.EclipticFrame,
            Evrerel.Space.PrimaryPlanets.sun);

        IkeyaZhang = new Evrerel.Space.BodyMath(
            new EllipticalOrbit(AU * 0.5070761960880019, 0.990111, 28.1206, 93.3718, 34.6666, 0, 134113.1911665, 2452352.47847), 
            new UniformRotationModel(7, 0, Astronomy.J2000, 0, 0), 
            Evrerel.Space.BodyMath.EclipticFrame,
            Evrerel.Space.PrimaryPlanets.sun);
    }
}
