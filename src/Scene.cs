using UnityEngine;
using System.Collections.Generic;

/* Scene
 * ---------------------------------
 * Controls spawning, death, etc.
 */

public class Scene : MonoBehaviour 
{
    // Inspector properties
    public bool         m_useDebug          = false;    // Use on-screen buttons and sliders
    public SceneState   m_defaultState;
    public GUISkin      m_skin              = null;
    public float        m_transitionTime;               // Seconds

    public float        m_deathStateDuration;

    // Private properties
    protected SceneState    m_state         = SceneState.None;
    protected SceneState    m_targetState   = SceneState.None;
    protected float         m_stateEnterTime= 0.0f;
    protected float         m_stateExitTime = 0.0f;
    protected float         m_scenePresence = 0.0f;

    protected Shell     m_shell   = null;
    protected HUD       m_hud     = null;
    protected Player    m_player  = null;

    public Vector2      m_mapSize;                  // W,H in tiles
    public float        m_mapCoveragePercent;       // How much of the map should be walls, uncovered
    public float        m_mapClusterFactor;         // From 0 to 1, higher means tighter clustering

    protected Tile[,]   m_tiles     = null;
    public Tile         m_wallTile  = null;
    public Tile         m_floorTile = null;

    // Gameplay
    protected int   m_level             = 0;    // Increases every X seconds
    protected float m_time              = 0.0f; // Starts at 0, ends when the player dies  
    public float    m_defaultTime;
    public float    m_timePerPickup;            // How much time each pickup adds

    public SpawnInfo[]  m_enemies               = null;
    public int          m_enemyConcurrentDefault;        // Max concurrently alive on level 1
    public float        m_enemyConcurrentIncrease;       // Added to the max each level
    protected float     m_enemyConcurrent;               // The current concurrent max
    protected int       m_enemyAlive            = 0;

    public SpawnInfo[]  m_pickups               = null;
    public int          m_pickupsConcurrent;
    protected int       m_pickupsSpawned        = 0;



    // Start
    void Start()
    {
        m_state         = m_defaultState;
        m_targetState   = SceneState.None;
        m_stateEnterTime= Time.time;
        m_stateExitTime = 0.0f;

        // Find objects we want to bind
        m_shell = (Shell)FindObjectOfType(typeof(Shell));
        if (!m_shell)
            Debug.LogError("Scene couldn't bind Shell");

        m_hud = (HUD)FindObjectOfType(typeof(HUD));
        if (!m_hud)
            Debug.LogError("Scene couldn't bind HUD");

        m_player = (Player)FindObjectOfType(typeof(Player));
        if (!m_player)
            Debug.LogError("Scene couldnt' bind Player");
    }

    // Update
    void Update()
    {
        if (m_targetState != SceneState.None)
        {
            // Fades presence from 1 down to 0 over m_transitionTime after a request; e.g. with 0.5
            // s, 0.25 s after RequestState presence is 0.5. A zero transition time makes this
            // divide by zero.
            m_scenePresence = Mathf.Clamp(1.0f - (Time.time-m_stateExitTime) / m_transitionTime, 0.0f, 1.0f);

            // Change states once fully swapped out
            if (m_scenePresence == 0.0f)
            {
                // The switch only happens once presence reaches exactly 0, so the old state keeps
                // updating through the whole fade-out.
                SetState(m_targetState);
            }
        } else
        {
            // With no pending request, presence fades back up from 0 to 1 after the state is
            // entered.
            m_scenePresence = Mathf.Clamp((Time.time - m_stateEnterTime) / m_transitionTime, 0.0f, 1.0f);
        }


        
        // Main scene state processing
        switch (m_state)
        {
            case SceneState.None:
            case SceneState.Disabled:
                break;

            case SceneState.Loading:
                // Waits for the fade into Loading to finish; otherwise the map would be
                // regenerated every frame while a request is pending.
                if (m_targetState != SceneState.None)  break;

                // Clear old map and entities
                ClearMap();
                // Entities are cleared before the map is rebuilt so spawn counters start from
                // zero.
                ClearEntities();

                // Generate a new map
                GenerateMap();

                // Start playing
                RequestState(SceneState.Playing);

                break;

            case SceneState.Playing:
                {
                    // Countdown
                    m_time -= Time.deltaTime;
                    // Death is requested once, while no request is pending; the break skips
                    // spawning once the timer has run out.
                    if (m_time <= 0.0f)
                    {
                        if (m_targetState == SceneState.None)
                            RequestState(SceneState.Death);
                        break;
                    }

                    // Warning near the end
                    if (m_time <= 10.0f)
                    {
                        // Called every frame below ten seconds; how often it is heard depends on
                        // the voice's channel and interval limits.
                        AudioMixer.PlaySound("Countdown");
                    }


                    // Spawn new enemies as needed
                    while (m_enemyAlive < (int)m_enemyConcurrent)
                    {
                        // Select returns null when the list is empty or every priority is zero.
                        GameObject spawnPrefab = SpawnInfo.Select(m_enemies);

                        GameObject spawnObject = ObjectManager.InstantiateObject(spawnPrefab, RandomLocation(CheckType.Spawn), Quaternion.identity);
                        // Appending the time keeps names distinct across respawns.
                        spawnObject.name = spawnPrefab.name + Time.time.ToString();
                        m_enemyAlive++;
                    }

                    // Spawn new pickups as needed
                    while (m_pickupsSpawned < m_pickupsConcurrent)
                    {
                        GameObject spawnPrefab = SpawnInfo.Select(m_pickups);

                        GameObject spawnObject = ObjectManager.InstantiateObject(spawnPrefab, RandomLocation(CheckType.Spawn), Quaternion.identity);
                        spawnObject.name = spawnPrefab.name + m_pickupsSpawned.ToString();
                        m_pickupsSpawned++;
                    }

                }
                break;

            case SceneState.Death:
                // Measured from when Death was entered, so the death pause includes its own
                // fade-in.
                if (m_targetState == SceneState.None && Time.time - m_stateEnterTime >= m_deathStateDuration)
                {
                    RequestState(SceneState.GameOver);
                }

                break;

            case SceneState.GameOver:
                break;
        }   // switch

    }   // Update

    

    // Add seconds to the timer
    public void AddTime()
    {
        // Each call adds a fixed amount, with no upper limit on the timer.
        m_time += m_timePerPickup;
    }

    // Clear all entities
    void ClearEntities()
    {
        // Enemies
        List<Enemy> enemies = Enemy.s_enemies;
        // Relies on DestroyObject removing the entry from Enemy.s_enemies; the 100 cap stops the
        // loop if it does not.
        int count = 0;
        while (enemies.Count > 0 && count < 100)
        {
            ObjectManager.DestroyObject(enemies[0].gameObject);
            count++;
        }

        // Resets the alive count no matter how many were actually removed.
        m_enemyAlive = 0;


        // Pickups
        List<Pickup> pickups = Pickup.s_pickups;
        count = 0;
        while (pickups.Count > 0 && count < 100)
        {
            ObjectManager.DestroyObject(pickups[0].gameObject);
            count++;
        }

        m_pickupsSpawned = 0;

    }   // ClearEntities

    // Clear the map data so we can generate a new one
    public void ClearMap()
    {
        // Reset the pool, if deleted tiles did exist
        if (m_tiles != null)
        {
            // Uses the current m_mapSize, so the size must not change between GenerateMap and
            // ClearMap.
            for (int x=0; x<m_mapSize.x; x++)
            {
                for (int y=0; y<m_mapSize.y; y++)
                {
                    if (m_tiles[x,y] != null)
                    {
                        ObjectManager.DestroyObject(m_tiles[x,y].gameObject);
                        m_tiles[x,y] = null;
                    }
                }
            }
        }

        // Remove rogue objects that may not be in the array
        Tile[] deletableTiles = (Tile[])GameObject.FindObjectsOfType(typeof(Tile));
        foreach(Tile tile in deletableTiles)
        {
            ObjectNode node = (ObjectNode)tile.GetComponent(typeof(ObjectNode));
            // Inactive nodes are already back in the pool and are skipped.
            if (node != null && node.isActive)
                ObjectManager.DestroyObject(node);
        }
    }

    // Check that a tile is valid and unoccupied for a certain purpose
    public bool CheckTile(int x, int y, CheckType type)
    {
        // The bounds check must come first, because m_tiles is indexed right after it.
        if (x < 0 || x >= m_mapSize.x || y < 0 || y >= m_mapSize.y) return false;


        // m_tiles must already be generated; an entry still null would throw here.
        if (m_tiles[x, y].isObstruction)  return false;

        // Spawn checks keep a 3x3 zone clear around the player's rounded tile position.
        if (type != CheckType.MovePlayer && type != CheckType.MoveEnemy)
        {
            // Needs to be a few tiles from the player if respawning or spawning
            int playerX = (int)Mathf.Round(m_player.transform.position.x);
            int playerY = (int)Mathf.Round(m_player.transform.position.y);
            if (Mathf.Abs(x - playerX) <= 1   &&   Mathf.Abs(y - playerY) <= 1) return false;
        }

        // Player moves ignore enemies and pickups so the player can walk into them; every other
        // check treats them as occupied.
        if (type != CheckType.MovePlayer)
        {
            List<Enemy> enemies = Enemy.s_enemies;
            for (int i=0; i<enemies.Count; i++)
            {
                if (Mathf.Round(enemies[i].transform.position.x) == x  &&  Mathf.Round(enemies[i].transform.position.y) == y)
                    return false;
            }
        }

        if (type != CheckType.MovePlayer)
        {
            List<Pickup> pickups = Pickup.s_pickups;
            for (int i=0; i<pickups.Count; i++)
            {
                if (Mathf.Round(pickups[i].transform.position.x) == x  &&  Mathf.Round(pickups[i].transform.position.y) == y)
                    return false;
            }
        }

        return true;
    }   // CheckTile

    // DoGUI (called from Shell instead of OnGUI)
    public void DoGUI()
    {

        switch (m_state)
        {   
            case SceneState.None:
            case SceneState.Disabled:
                break;

            case SceneState.Loading:
                break;

            case SceneState.Playing:
                if (m_useDebug)
                {
                    if (GUI.Button(new Rect(0.0f, 0.0f, 200.0f, 50.0f), "Regenerate"))
                    {
                        // Regenerating goes through Loading, which clears entities and builds a
                        // new map.
                        RequestState(SceneState.Loading);
                    }

                    GUI.Label(new Rect(0, 60, 200, 20), "Coverage: " + m_mapCoveragePercent);
                    // Slider changes take effect only on the next GenerateMap.
                    m_mapCoveragePercent = GUI.HorizontalSlider(new Rect(0, 80, 200, 20), m_mapCoveragePercent, 0.0f, 1.0f);

                    GUI.Label(new Rect(0, 100, 200, 20), "Clustering: " + m_mapClusterFactor);
                    m_mapClusterFactor = GUI.HorizontalSlider(new Rect(0, 120, 200, 30), m_mapClusterFactor, 0.0f, 1.0f);
                }
                break;

            case SceneState.Death:
                break;

            case SceneState.GameOver:
                break;
        }   // switch
    }   // DoGUI


    // Generate a new map
    void GenerateMap()
    {
        // Create the map
        m_tiles = new Tile[(int)m_mapSize.x, (int)m_mapSize.y];

        // Ints for readability
        int width  = (int)m_mapSize.x;
        int height = (int)m_mapSize.y;

        // Get map coverage
        int coverage = width * height;


        // Calc the number of walls (rounding down)    
        int numWalls  = (int)(coverage * m_mapCoveragePercent);
        
        // A list of walls we're generating, for easy searching
        Tile[] walls = new Tile[numWalls];
        int    wallCount=0;


        // Random clustered: Start by generating a batch of clustered walls, then random single walls

        // Number of clusters (at least one cluster, unless there are no walls)
        int numClusters = Mathf.Min(numWalls, Mathf.Max(1, (int)(numWalls * Mathf.Clamp(1.0f-m_mapClusterFactor, 0.0f, 1.0f))));

        // Generate tight clusters of walls
        for (int i=0; i<numClusters; i++)
        {
            // Seeds can land on the same tile; the earlier tile is then replaced in m_tiles but
            // stays in the walls list.
            int x = Random.Range(0, width);
            int y = Random.Range(0, height);

            m_tiles[x,y] = GenerateTile(x, y, "Wall", m_wallTile);
            walls[wallCount] = m_tiles[x,y];
            
            wallCount++;
        }   // for each wall

        // Generate any remaining walls next to existing ones in a random order
        for (int i=0; i<numWalls - numClusters; i++)
        {
            int j=0;
            // Tries are capped at coverage squared so a map with no room left cannot hang.
            while (j < coverage*coverage)
            {
                // Pick a random existing wall
                int wallIndex = Random.Range(0, wallCount);

                // Find out if it has an open spot next to it
                int wallX = (int)(walls[wallIndex].transform.position.x);
                int wallY = (int)(walls[wallIndex].transform.position.y);

                // Each direction is -1 or +1 when that neighbour is open inside the map, and 0
                // otherwise.
                int left  = (wallX > 0)        &&  (m_tiles[wallX-1, wallY] == null)    ? -1 : 0;
                int right = (wallX < width-1)  &&  (m_tiles[wallX+1, wallY] == null)    ?  1 : 0;
                int up    = (wallY > 0)        &&  (m_tiles[wallX, wallY-1] == null)    ? -1 : 0;
                int down  = (wallY < height-1) &&  (m_tiles[wallX, wallY+1] == null)    ?  1 : 0;

                // If all zero, keep searching random remaining walls until we find one we can extend 
                if (left == 0 && right == 0 && up == 0 && down == 0)
                {
                    j++;
                    continue;
                }

                // Pick a random spot

                float scaleX = Random.Range((float)left, (float)right);
                float scaleY = Random.Range((float)up,   (float)down);

                // The larger random component picks the axis; when the chosen direction is blocked
                // the fallback steps -1.
                if (Mathf.Abs(scaleX) > Mathf.Abs(scaleY))
                    wallX += (right <= 0) ? -1 : (int)(Mathf.Sign(scaleX));
                else
                    wallY += (down <= 0)  ? -1 : (int)(Mathf.Sign(scaleY));

                // Create a wall at the location
                m_tiles[wallX, wallY] = GenerateTile(wallX, wallY, "Wall", m_wallTile);
                walls[wallCount] = m_tiles[wallX, wallY];

                wallCount++;

                break;
            } // while

            // A failed search still counts toward the loop, so fewer walls than numWalls may be
            // placed.
            if (j >= coverage*coverage)
            {
                Debug.LogError("Infinite loop detected while generating the map");
            }
        }   // for each wall

        // Generate any necessary borders
        for (int x=0; x<width; x++)
        {
            // Borders fill only empty cells, so walls that are already there are kept.
            if (m_tiles[x,        0]        == null) m_tiles[x, 0]         = GenerateTile(x, 0,            "Wall", m_wallTile);
            if (m_tiles[x,        height-1] == null) m_tiles[x, height-1]  = GenerateTile(x, height-1,     "Wall", m_wallTile);
        }
        for (int y=0; y<height; y++)
        {
            if (m_tiles[0,        y]        == null) m_tiles[0, y]         = GenerateTile(0, y,            "Wall", m_wallTile);
            if (m_tiles[width-1,  y]        == null) m_tiles[width-1, y]   = GenerateTile(width-1, y,      "Wall", m_wallTile);
        }


        // Fill in floors everywhere else that there was not a wall or border
        for (int x=0; x<width; x++)
            for (int y=0; y<height; y++)
            {
                if (m_tiles[x,y] == null)
                    m_tiles[x,y] = GenerateTile(x, y, "Floor", m_floorTile);
            }

    }   // GenerateMap

    // Generate a specific type of tile at a location, returning the component for storing in the map
    Tile GenerateTile(int x, int y, string name, Tile tile)
    {
        // Tiles sit at z 0 while spawned entities sit at z -1, one unit per tile, so a world
        // position rounds to its tile index.
        GameObject newObj = ObjectManager.InstantiateObject(tile, new Vector3(x,y,0.0f), Quaternion.identity);
        newObj.name = name + "[" + x.ToString() + "," + y.ToString() + "]";

        // Underneath on the hierarchy for neatness
        newObj.transform.parent = transform;


        // Return the component for easy storage in the map
        return (Tile)newObj.GetComponent(typeof(Tile));
    }   // GenerateTile

    // Get the current level
    public int GetLevel()
    {
        return m_level;
    }

    // Get a tile by map x, y
    public Tile GetTile(int x, int y)
    {
        return m_tiles[x, y];
    }

    // Get the current time remaining
    public float GetTime()
    {
        return m_time;
    }

    // Level up
    public void LevelUp()
    {
        m_level++;
        // Raises the concurrent enemy cap by a fraction per level; new enemies appear once the
        // whole number goes up.
        m_enemyConcurrent += m_enemyConcurrentIncrease;

        m_hud.Message("LEVEL UP!");
        AudioMixer.PlaySound("Level Up");
    }   // LevelUp

  
    // Request a new state
    public void RequestState(SceneState state)
    {
        // The fade-out runs from this time, and a later request before the switch replaces the
        // target.
        m_stateExitTime = Time.time;
        m_targetState   = state;
    }   // RequestState

    // Get a random empty spot, or a zero vector if none is found
    Vector3 RandomLocation(CheckType type)
    {
        int coverage  = (int)m_mapSize.x * (int)m_mapSize.y;

        // Pick a random position
        for (int i=0; i<coverage*coverage; i++)
        {
            int x = Random.Range(0, (int)m_mapSize.x);
            int y = Random.Range(0, (int)m_mapSize.y);

            if (CheckTile(x, y, type))
                return new Vector3(x, y, -1.0f);
        }   // for each try

        // No success
        Debug.LogError("Infinite loop detected");
        // The origin may be a wall tile.
        return Vector3.zero;
    }   // RandomLocation
    

    // Subtract the alive enemy count
    public void SubtractEnemy()
    {
        m_enemyAlive--;
    }

    // Subtract the count of pickups that are ready
    public void SubtractPickup()
    {
        m_pickupsSpawned--;
    }

    // Set the state, initializing as needed
    void SetState(SceneState state)
    {
        // Clean up the old state
        switch (m_state)
        {
            case SceneState.None:
            case SceneState.Disabled:
            case SceneState.Loading:
            case SceneState.Playing:
                break;

            case SceneState.Death:
                break;

            case SceneState.GameOver:
                break;
        }   // switch

        // Update current state
        m_state = m_targetState;
        m_targetState = SceneState.None;
        m_stateEnterTime = Time.time;

        // Initialize new state
        switch (m_state)
        {
            case SceneState.None:
                break;

            case SceneState.Disabled:
                break;

            case SceneState.Loading:
                break;

            case SceneState.Playing:
                // Entering Playing resets the level, the enemy cap and the timer before the player
                // spawns.
                m_level = 1;
                m_enemyConcurrent = m_enemyConcurrentDefault;
                m_time = m_defaultTime;

                // Spawn checks need the player position, so the player may be moved onto a spot
                // next to its old position.
                m_player.Spawn(RandomLocation(CheckType.Spawn));
                break;

            case SceneState.GameOver:
                // Entities are removed before the shell shows the game over menu.
                ClearEntities();
                m_player.Hide();

                m_shell.RequestState(ShellState.GameOver);
                break;
        }   // switch

    }   // SetState
}
