/// <summary>
/// Serializable animation set whose copy constructor copies each ItemAnimation into a fresh array.
/// </summary>
[System.Serializable]
public class Animations{
	public string background;
	public ItemAnimation[] items;
	public Animations(Animations obj){
		background = obj.background;
		items = new ItemAnimation[obj.items.Length];
		for(int i=0;i<obj.items.Length;i++){
			items[i] = new ItemAnimation(obj.items[i]);
		}
	}
}
