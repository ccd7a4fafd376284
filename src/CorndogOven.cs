/*
 * Builds the layered sprites of a corndog oven tray. Each Add method spawns a dynamically loaded
 * sprite under m_foods, gives it a fixed sorting order and places it in a two-column slot taken
 * from its index. Decorations are also kept in a list so they can be removed as a group. Open
 * swaps the lid objects and plays a door sound.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Plugins;
public class CorndogOven : MonoBehaviour {

	public GameObject m_up;
	public GameObject m_cover;

	public GameObject m_foods;

	/// <summary>
	/// Set in Start, so Start must have run before any Add call, since CreateSprite clones this
	/// template.
	/// </summary>
	private GameObject m_prefab;
	private GameObject CreateSprite(string path){
		GameObject sprite = Instantiate<GameObject>(m_prefab);
		sprite.GetComponent<DynamicAsset>().url = path;
		sprite.transform.SetParent(m_foods.transform,false);
		return sprite;
	}
	/// <summary>
	/// index is not read here, so each caller positions the sprite itself. A positive dt makes the
	/// sprite fully transparent and fades it in over dt seconds, while the default 0 shows it at
	/// once.
	/// </summary>
	private GameObject AddSprite(int index,string path, float scale, float dt = 0, int sortOrder = 1){
		GameObject hotdog = CreateSprite(path);
		hotdog.name = "sprite";
		hotdog.transform.localScale = Vector3.one * scale;
		hotdog.GetComponent<SpriteRenderer>().sortingOrder = sortOrder;
		if(dt > 0){
			Color _color = hotdog.GetComponent<SpriteRenderer>().color;
			_color.a = 0;
			hotdog.GetComponent<SpriteRenderer>().color = _color;
			hotdog.GetComponent<SpriteRenderer>().DOFade(1, dt);
		}
		return hotdog;
	}
	// Use this for initialization
	void Start () {
		m_prefab = Resources.Load("Prefab/SpriteDynamic") as GameObject;
	}
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// Even indices go to the left column and odd ones to the right, and each pair moves up one
	/// row. For index 3, x = -1.0 + 2.1*1 = 1.1 and y = 0.58*1 = 0.58. Order 5 draws this batter
	/// above the lower batter (2), sausages (3) and decorations (4).
	/// </summary>
	public void AddBatterUp(int index, string path, float scale = 1, float dt = 0){
		GameObject hotdog = AddSprite(index,path,scale,dt,5);
		hotdog.transform.localPosition = new Vector3(-1.0f+2.1f*(index%2),0.58f * (index / 2));
	}

	public void AddBatterDown(int index, string path, float scale = 1, float dt = 0){
		GameObject hotdog = AddSprite(index,path,scale,dt,2);
		hotdog.transform.localPosition =  new Vector3(-1.0f+2.1f*(index%2),0.58f * (index / 2));
	}

	/// <summary>
	/// Sausages spread wider and sit slightly lower than batter. Index 2 gives x = -1.36 and y =
	/// -0.07 + 0.58 = 0.51.
	/// </summary>
	public void AddSausage(int index,string path, float scale=1, float dt = 0){
		GameObject sausage = AddSprite(index,path,scale,dt,3);
		sausage.transform.localPosition =  new Vector3(-1.36f+2.72f*(index%2),-0.07f+0.58f * (index / 2));
	}

	private List<GameObject> m_decList = new List<GameObject>();
	/// <summary>
	/// Destroys only the sprites added through AddDecoration, then empties the list so later calls
	/// don't touch destroyed objects.
	/// </summary>
	public void CleanDecoration(){
		foreach(GameObject go in m_decList){
			Destroy(go);
		}
		m_decList.Clear();
	}
		
	public void AddDecoration(int index, string path, float scale=1, float dt = 0){
		GameObject deco = AddSprite(index,path,scale,dt,4);
		deco.transform.localPosition =  new Vector3(-1.0f+2.1f*(index%2),0.58f * (index / 2));
		m_decList.Add(deco);
	}

	/// <summary>
	/// Moves an existing object into the same slot and sorting order that the path overload of
	/// AddSausage uses.
	/// </summary>
	public void AddSausage(int index,GameObject obj){
		obj.transform.SetParent(m_foods.transform);
		obj.transform.localPosition =  new Vector3(-1.36f+2.72f*(index%2),-0.07f+0.58f * (index / 2));
		obj.GetComponent<SpriteRenderer>().sortingOrder = 3;
	}

	public void Open(bool open = true){
		m_up.SetActive(open);
		m_cover.SetActive(!open);
		AudioManager.Instance.PlaySoundEffect(SoundConifgs.Sound_open_close_door_cone);
	}
}
