/*
 * Every SpawnTimer seconds, picks a random spawn point from all those found in the scene and
 * spawns a collectable there, skipping the point used last and any point that already holds one.
 */
using UnityEngine;

public class ArcadeCollectionManager : MonoBehaviour
{
	public ArcadeCollectableSpawn[]		AllCollectableSpawns;
	public float						SpawnTimeDescreaseEachSpawn;
	public ArcadeCollectableSpawn		m_lastUsedSpawn;
	public float						m_timer;
	public bool							m_isSpawning;
	private int							m_spawnRetrys;
	public float						SpawnTimer = 5f;

    private void OnEnable()
    {
		AllCollectableSpawns = FindObjectsOfType<ArcadeCollectableSpawn>();
    }
    
    void Update()
    {
		m_timer += Time.deltaTime;

		if (m_timer >= SpawnTimer && !m_isSpawning)
		{
			SpawnNewCollectable();
		}
	}

	private void SpawnNewCollectable()
	{
		m_isSpawning = true;

		int rand = Random.Range(0, AllCollectableSpawns.Length);

		// A rejected pick retries recursively; after five rejections in a row the timer restarts
		// and the last-used point is forgotten, so the next round may pick it again.
		if (m_lastUsedSpawn == AllCollectableSpawns[rand] || AllCollectableSpawns[rand].HasChildSpawn)
		{
			m_spawnRetrys++;
			if (m_spawnRetrys == 5)
			{
				PrepareForNewSpawn();
				m_lastUsedSpawn = null;
				return;
			}
			SpawnNewCollectable();
			return;
		}

		// Otherwise
		m_spawnRetrys = 0;
		AllCollectableSpawns[rand].Spawn();
		m_lastUsedSpawn = AllCollectableSpawns[rand];
		PrepareForNewSpawn();
	}

	private void PrepareForNewSpawn()
	{
		m_spawnRetrys = 0;
		m_timer = 0f;
		m_isSpawning = false;
	}
}
