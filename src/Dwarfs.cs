/*
 * Builds six minor bodies once, in the static constructor, each from an elliptical orbit around
 * the sun in the ecliptic frame plus a uniform rotation model. As with the comets, the first orbit
 * argument is written in AU and scaled to kilometres, and the bodies are shared through public
 * static fields.
 */
using Evrerel.Lib;
using Evrerel.Space.Planets.Celestia;
using Evrerel.Space.Planets.Celestia.Rotation;

public static class Dwarfs
{
    public static Evrerel.Space.IBodyMath Ceres;
    public static Evrerel.Space.IBodyMath Makemake;
    public static Evrerel.Space.IBodyMath Haumea;
    public static Evrerel.Space.IBodyMath Sedna;
    public static Evrerel.Space.IBodyMath Eris;
    public static Evrerel.Space.IBodyMath Eros;

    static Dwarfs()
    {
        double AU = 1.495978707e+08;

        // Ceres alone gives its rotation model an explicit epoch instead of Astronomy.J2000.
        Ceres = new Evrerel.Space.BodyMath(
            new EllipticalOrbit(AU * 2.5466561999999997, 0.0793, 10.584, 80.483, 74.043, 232.067, 1680.2011349999998, 2452600.5), 
            new UniformRotationModel(0.378090, 339.8500061035156, 2449249.91125, 11, 29), 
            Evrerel.Space.BodyMath.EclipticFrame,
            Evrerel.Space.PrimaryPlanets.sun);

        Makemake = new Evrerel.Space.BodyMath(
            new EllipticalOrbit(AU * 38.707284, 0.1519, 28.998, 79.416, 245.848, 213.919, 112617.16725, 2453600.5), 
            new UniformRotationModel(2, 0, Astronomy.J2000, 0, 0), 
            Evrerel.Space.BodyMath.EclipticFrame,
            Evrerel.Space.PrimaryPlanets.sun);

        Haumea = new Evrerel.Space.BodyMath(
            new EllipticalOrbit(AU * 35.1565968, 0.1888, 28.195, 121.895, 239.512, 198.075, 104210.208, 2453600.5),
            new UniformRotationModel(0.16313333333333332, 0, Astronomy.J2000, 0, 0), 
            Evrerel.Space.BodyMath.EclipticFrame,
            Evrerel.Space.PrimaryPlanets.sun);

        Sedna = new Evrerel.Space.BodyMath(
            new EllipticalOrbit(AU * 75.81443079999997, 0.8574, 11.93, 144.493, 311.827, 357.881, 4477529.987249999, 2453200.5), 
            new UniformRotationModel(0.4166666666666667, 0, Astronomy.J2000, 0, 0), 
            Evrerel.Space.BodyMath.EclipticFrame,
            Evrerel.Space.PrimaryPlanets.sun);

        // Eris, Eros and Ceres are the only bodies here with nonzero last two rotation arguments;
        // Makemake, Haumea and Sedna leave them at zero.
        Eris = new Evrerel.Space.BodyMath(
            new EllipticalOrbit(AU * 37.8087056, 0.4416, 44.177, 35.875, 151.311, 197.538, 203498.307, 2453600.5),
            new UniformRotationModel(1.08, 0, Astronomy.J2000, 79.80000305175781, 144), 
            Evrerel.Space.BodyMath.EclipticFrame,
            Evrerel.Space.PrimaryPlanets.sun);

        // Besides Ceres, Eros is the only body with a nonzero second rotation argument, and its
        // orbit epoch is a whole number rather than ending in .5.
        Eros = new Evrerel.Space.BodyMath(
            new EllipticalOrbit(AU * 1.1341063497015, 0.2222885, 10.830143, 304.430882, 178.613184, 208.403434, 643.20525, 2451171), 
            new UniformRotationModel(0.21958333333333332, 338.1650085449219, Astronomy.J2000, 78.69999694824219, 107.2300033569336), 
            Evrerel.Space.BodyMath.EclipticFrame,
            Evrerel.Space.PrimaryPlanets.sun);
    }
}
