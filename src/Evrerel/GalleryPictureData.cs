namespace Evrerel {
namespace SolarWalk {
public class GalleryPictureData
{
	public string	id;
	public int[][]	sizes;
	public	string	name;
	public	string	description;
	public	string	copyright;
	
	public GalleryPictureData(string id, int[][] sizes, string name, string description, string copyrightURL)
	{
		this.id = id;
		// Array.Clone copies only the outer array, so the inner arrays stay shared with the
		// caller; a null sizes throws here.
		this.sizes = (int[][]) sizes.Clone();
		this.name = name;
		this.description = description;
		this.copyright = copyrightURL;
	}
}

} // namespace SolarWalk
} // namespace Evrerel
