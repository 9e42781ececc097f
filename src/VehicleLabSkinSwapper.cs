/*
 * Shows one skin under the vehicle's skin parent, picked from prefabs loaded from the Resources
 * folder "Vehicles". Update acts only while no skin is current: it adopts an existing child, else
 * instantiates DefaultSkinPrefab, else the first loaded prefab. NextSkin and PreviousSkin destroy
 * the current skin, step the index with wrap-around and instantiate the new one. Disabling
 * destroys the current skin, so Update builds one again when re-enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class VehicleLabSkinSwapper : MonoBehaviour 
{
	public Transform VehicleSkinParent;

	public int CurrentSkinIndex;
	public Text SkinNameText;
	public float SkinScale = 1.5f;
	public GameObject DefaultSkinPrefab;

	private GameObject[] m_skinPrefabs;
	private GameObject m_currentSkin;

	void Start()
	{
		if( DefaultSkinPrefab )
			DefaultSkinPrefab.SetActive(false);
	}

	void PrepareSkins()
	{
		// Prefabs load lazily on first use and are then cached in m_skinPrefabs.
		if( m_skinPrefabs == null )
        	LoadSkins();
    }

    void LoadSkins()
    {
        m_skinPrefabs = Resources.LoadAll<GameObject>("Vehicles");
    }

	void OnDisable()
	{
		 DestroySkin();
	}

	void Update()
	{
		if( m_currentSkin != null )
			return;

		// With no parent assigned, it is found through the local vehicle's VehicleSkin component.
		if(VehicleSkinParent == null )
		{
			VehicleDrive drive = GetComponentInParent<VehicleDrive>();
			LocalPlayerProxy proxy = drive.SceneProxy;
			GameObject localVehicle = proxy.LocalVehicle;
			VehicleSkin vehicleSkin = localVehicle.GetComponentInChildren<VehicleSkin>();
			VehicleSkinParent = vehicleSkin.transform.parent;

			if( VehicleSkinParent == null )
			{
				return;
			}
		}
		
		if( VehicleSkinParent .transform.childCount > 0)
		{
			// -1 marks a skin that did not come from the loaded list; SetSkinName shows
			// "[Default]" for it.
			CurrentSkinIndex = -1;
			m_currentSkin = VehicleSkinParent .transform.GetChild(0).gameObject;
			SetSkinName();
		}
		else if( DefaultSkinPrefab )
		{
			CurrentSkinIndex = -1;
			
			CreateSkinFromPrefab(DefaultSkinPrefab);
			SetSkinName();
		}
		else
		{
			CurrentSkinIndex = 0;
			CreateSkinFromIndex();
		}
	}

	void CreateSkinFromIndex()
	{
		PrepareSkins();
		var skin = m_skinPrefabs[CurrentSkinIndex];

		CreateSkinFromPrefab(skin);
		SetSkinName();
	}

	void CreateSkinFromPrefab(GameObject prefab)
	{
		m_currentSkin = Instantiate(prefab, VehicleSkinParent);

		// Scaling the parent rather than the skin keeps the scale applied when the skin is
		// swapped.
		VehicleSkinParent.transform.localScale = Vector3.one * SkinScale;

		m_currentSkin.SetActive(true);
	}

	void SetSkinName()
	{
		if( SkinNameText )
		{
			if( CurrentSkinIndex != -1 )
				SkinNameText.text = "[" + CurrentSkinIndex +"] " +  m_currentSkin.name;
			else
				SkinNameText.text = "[Default]" +  m_currentSkin.name;
		}	
	}

	public void DestroySkin()
	{
		if( m_currentSkin )
		{
			Destroy(m_currentSkin);
			m_currentSkin = null;
		}
	}

	void StepSkinIndex( int step )
	{
		PrepareSkins();
		// Adding Length before the modulo keeps the result non-negative. With 5 skins, index 0 and
		// step -1 give 4; from -1 with step 1 the result is 0.
		CurrentSkinIndex = (CurrentSkinIndex+m_skinPrefabs.Length+step) % m_skinPrefabs.Length;
	}

	public void NextSkin()
	{
		DestroySkin();

		StepSkinIndex(1);
		CreateSkinFromIndex();
	}

	public void PreviousSkin()
	{
		DestroySkin();

		StepSkinIndex(-1);
		CreateSkinFromIndex();
	}
}
