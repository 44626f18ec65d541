/*
 * Builds the board and carries out the board actions of both sides. Start creates one
 * CellController per GridData cell and scatters towers and farms at random outside the two 3x3
 * corners. It then places one shared base object over each 2x2 corner and assigns those corners to
 * Player and Enemy. The build and invasion coroutines write each change into gridData first and
 * then push it to the scene through the controller array, which mirrors gridData.cells by the same
 * [x, y] index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GridController : MonoBehaviour
{
    /// <summary>
    /// Board size in cells. CreateGrid sizes both gridData and cellControllers from these values,
    /// and later loops and corner indices read them again, so they have to keep matching those
    /// arrays.
    /// </summary>
    public int width = 10;
    public int height = 10;

    public GridData gridData;

    [SerializeField] private LayerMask interactableLayer;

    public CellController cellPrefab;
    public Tower towerPrefab;
    public Farm farmPrefab;
    public Temple templePrefab;

    public Tower basePrefab;
    [HideInInspector] public Transform cellsRoot;


    /// <summary>
    /// Scene objects indexed [x, y] exactly like gridData.cells; GetController finds a cell's
    /// controller from that cell's own x and y.
    /// </summary>
    private CellController[,] cellControllers;


    [Header("Generation")]
    [SerializeField] private int towerCount = 10;
    [SerializeField] private int farmCount = 6;

    private void Start()
    {
        // Has to be set before CreateGrid, which parents every instantiated cell to cellsRoot.
        cellsRoot = transform;
        CreateGrid();
        SpawnObjects();

        // Claims the 2x2 corners as starting zones. With width = height = 10, x and y running 0..1
        // mark (0,0)-(1,1) for the player and (9,9)-(8,8) for the enemy, the same cells
        // SpawnObjects covered with the bases.
        for (int x = 0; x < 2; x++)
        {
            for (int y = 0; y < 2; y++)
            {
                var cell = gridData.GetCell(x, y);
                cell.affil = Affil.Player;
                gridData.AddToPlayerZone(x, y);
                GetController(cell).SetData(cell);

                cell = gridData.GetCell(width - 1 - x, height - 1 - y);
                cell.affil = Affil.Enemy;
                gridData.AddToEnemyZone(width - 1 - x, height - 1 - y);
                GetController(cell).SetData(cell);

            }
        }

        // Highlights and visuals are computed once all zones and buildings exist.
        UpdateInvasionOnScene();
        RefreshAllCellVisual();
    }

    private void Update()
    {

    }

    /// <summary>
    /// Needs a cell for which cellData.HasEnemyBuilding(Affil.Player) is true and at least one
    /// player tower or base within range of it.
    /// </summary>
    public bool PlayerAttackAvailable(CellController cell)
    {
        if (cell.cellData.HasEnemyBuilding(Affil.Player))
        {
            int count = GetPlayerTowersInRange(cell.cellData, Affil.Player).Count;
            Debug.Log(count);
            return (count > 0);
        }
        else
            return false;
    }

    /// <summary>
    /// Collects player towers and the base whose range reaches the cell, using straight-line
    /// distance between cell coordinates. A tower at (2,3) with range 5 reaches (5,7), since
    /// sqrt(3² + 4²) = 5.
    /// </summary>
    private List<Tower> GetPlayerTowersInRange(CellData cellData, Affil affil)
    {
        List<Tower> towers = new List<Tower>();
        foreach(CellData cell in gridData.playerZone)
        {
            if (cell.buildtype == BuildType.Tower || cell.buildtype == BuildType.Base)
            {
                Tower tower = GetController(cell).build as Tower;
                if (tower.range >= Mathf.Sqrt(Mathf.Pow(cell.x - cellData.x, 2) + Mathf.Pow(cell.y - cellData.y, 2)))
                {
                    towers.Add(tower);
                }
            }
        }
        return towers;
    }
    /// <summary>
    /// Same search as the CellData overload, but the Contains check keeps the player base, which
    /// sits on four playerZone cells as a single Tower, from being added and attacking up to four
    /// times.
    /// </summary>
    private List<Tower> GetPlayerTowersInRange(CellController cellTarget, Affil affil)
    {
        List<Tower> towers = new List<Tower>();
        foreach(CellData cell in gridData.playerZone)
        {
            if (cell.buildtype == BuildType.Tower || cell.buildtype == BuildType.Base)
            {
                Tower tower = GetController(cell).build as Tower;
                if (tower.range >= Mathf.Sqrt(Mathf.Pow(cell.x - cellTarget.cellData.x, 2) + Mathf.Pow(cell.y - cellTarget.cellData.y, 2)) && !towers.Contains(tower))
                {
                    towers.Add(tower);
                }
            }
        }
        return towers;
    }

    /// <summary>
    /// True only for an empty cell owned by affil; price checks are left to the caller.
    /// </summary>
    public bool BuildAvailable(CellController obj,Affil affil)
    {
        var cell = GetCell(obj);
        return cell.affil == affil && cell.buildtype == BuildType.None;
    }

    /// <summary>
    /// The cell must be in playerInvasionZone as last computed by gridData.UpdatePlayerInvasion.
    /// </summary>
    public bool PlayerInvasionAvailable(CellController obj)
    {
        if (gridData.playerInvasionZone.Contains(GetCell(obj)))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Writes Temple into both gridData and the controller's cellData before spawning, so later
    /// lookups through either path see the building.
    /// </summary>
    public IEnumerator BuildTempleCoroutine(CellController obj)
    {
        CellData cell = GetCell(obj);
        gridData.cells[obj.cellData.x, obj.cellData.y].buildtype = BuildType.Temple;
        obj.cellData.buildtype = BuildType.Temple;

        Vector3 point = new Vector3(cell.x, cell.y, 0);
        point += this.transform.position;

        Temple temple = Instantiate(templePrefab, point, Quaternion.identity, obj.transform);
        obj.CreateBuild(temple, BuildType.Temple);
        obj.ChangeVisual(cell.affil);
        AudioManager.Instance.PlayBuildSFX();
        // gridData.UpdateBless runs now and again when the temple fires OnDeath.
        temple.OnDeath.AddListener(Bless);
        Bless();

        // Recomputes the player's invasion zone and redraws every cell once the new building is in
        // place.
        gridData.UpdatePlayerInvasion();
        UpdateInvasionOnScene();
        RefreshAllCellVisual();
        yield return null;
    }

    /// <summary>
    /// Same steps as the temple build, without blessing or a zone refresh; the cell is redrawn for
    /// its current affil.
    /// </summary>
    public IEnumerator BuildTowerCoroutine(CellController obj)
    {
        CellData cell = GetCell(obj);
        gridData.cells[obj.cellData.x, obj.cellData.y].buildtype = BuildType.Tower;
        obj.cellData.buildtype = BuildType.Tower;

        Vector3 point = new Vector3(cell.x, cell.y, 0);
        point += this.transform.position;

        Tower tower = Instantiate(towerPrefab, point, Quaternion.identity, obj.transform);
        obj.CreateBuild(tower, BuildType.Tower);
        obj.ChangeVisual(cell.affil);
        AudioManager.Instance.PlayBuildSFX();
        yield return null;
    }

    public void Bless()
    {
        gridData.UpdateBless();
    }

    /// <summary>
    /// Each player tower in range animates a shot at the target and then deals its damage, one
    /// after another. The loop stops once obj.build is null, so towers later in the list do nothing
    /// further.
    /// </summary>
    public IEnumerator PlayerAttackCoroutine(CellController obj)
    {
        var towers = GetPlayerTowersInRange(obj, Affil.Player);
        foreach (var tower in towers)
        {
            Debug.Log(tower);
            if (obj.build == null)
            {
                break;
            }
            else
            {
                yield return tower.AttackAnimation(new Vector2(obj.transform.position.x, obj.transform.position.y));
                obj.build.TakeDamage(tower.damage);
            }
        }
    }

    /// <summary>
    /// Applies the invasion in gridData, rehighlights the zone and waits for the animated refresh
    /// of only the invaded cell.
    /// </summary>
    public IEnumerator PlayerInvasionCoroutine(CellController obj)
    {
        gridData.PlayerInvasion(obj.cellData);
        UpdateInvasionOnScene();
        yield return RefreshCellVisual(obj.cellData.x, obj.cellData.y);
    }

    /// <summary>
    /// Recomputes the enemy's invasion zone and takes one cell from it at random. Random.Range with
    /// int bounds excludes the upper bound, so the index stays valid. With an empty zone the enemy
    /// invades nothing.
    /// </summary>
    public IEnumerator EnemyInvasion()
    {
        gridData.UpdateEnemyInvasion();
        if (gridData.enemyInvasionZone.Count > 0)
        {
            CellData targetPoint = gridData.enemyInvasionZone[Random.Range(0, gridData.enemyInvasionZone.Count)];
            gridData.EnemyInvasion(targetPoint);
            UpdateInvasionOnScene();
            yield return RefreshCellVisual(targetPoint.x, targetPoint.y);
            AudioManager.Instance.PlayRockSFX();
        }
    }

    /// <summary>
    /// Recomputes playerInvasionZone, then highlights every cell inside it and unhighlights all
    /// others, so highlights left from an earlier zone are cleared.
    /// </summary>
    public void UpdateInvasionOnScene()
    {
        gridData.UpdatePlayerInvasion();
        foreach (var cell in gridData.cells)
        {
            if (gridData.playerInvasionZone.Contains(cell))
            {
                GetController(cell).HighlightCell();
            }
            else
            {
                GetController(cell).UnHighlightCell();
            }
        }
    }

    public CellController GetController(CellData cellData)
    {
        return cellControllers[cellData.x, cellData.y];
    }

    /// <summary>
    /// Returns the cell stored in gridData at the controller's coordinates, the object that state
    /// changes are written to.
    /// </summary>
    public CellData GetCell(CellController cellController)
    {
        return gridData.cells[cellController.cellData.x, cellController.cellData.y];
    }

    /// <summary>
    /// Casts a ray from the mouse through the main camera against interactableLayer only. Returns
    /// null when nothing is hit or when the hit object has no CellController.
    /// </summary>
    public CellController TrySelectController()
    {
        var hit = Physics2D.GetRayIntersection(Camera.main.ScreenPointToRay(Input.mousePosition), Mathf.Infinity, interactableLayer);
        if (hit.collider)
        {
            return hit.collider.GetComponent<CellController>();
        }
        return null;
    }

    /// <summary>
    /// Creates a new GridData and one controller per cell at transform.position + (x, y). SetOrder
    /// receives height - y, so with height 10 row 0 gets 10 and row 9 gets 1.
    /// </summary>
    private void CreateGrid()
    {
        gridData = new GridData(width, height);

        cellControllers = new CellController[width, height];

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                var cell = gridData.GetCell(x, y);
                var point = new Vector3(x, y, 0) + transform.position;

                var cellController = Instantiate(cellPrefab, point, Quaternion.identity, cellsRoot);
                cellController.SetOrder(height - y);
                cellController.SetData(cell);
                cellControllers[x, y] = cellController;
            }
        }
    }

    /// <summary>
    /// Only cells outside both 3x3 corners are candidates. The same list goes to both
    /// PlaceBuildings calls, which remove each cell they use, so farms never land on a tower's
    /// cell.
    /// </summary>
    public void SpawnObjects()
    {
        List<CellData> availableCells = new List<CellData>();
        foreach (var cell in gridData.cells)
        {
            if (IsCellAllowedForBuilding(cell))
            {
                availableCells.Add(cell);
            }
        }

        PlaceBuildings(availableCells, towerCount, BuildType.Tower);
        PlaceBuildings(availableCells, farmCount, BuildType.Farm);

        // One base object sits at the center of the 2x2 corner (offset 0.5) and is registered on
        // all four controllers, so damage through any of them reaches the same Tower. Its death
        // ends the game through G.main, which Main assigns in Awake.
        Tower tower = Instantiate(basePrefab, transform.position + new Vector3(0.5f, 0.5f, 0), Quaternion.identity, transform);
        tower.SetView(Affil.Player);
        tower.OnDeath.AddListener(G.main.PlayerLose);
        cellControllers[0, 0].CreateBuild(tower, BuildType.Base);
        cellControllers[1, 0].CreateBuild(tower, BuildType.Base);
        cellControllers[0, 1].CreateBuild(tower, BuildType.Base);
        cellControllers[1, 1].CreateBuild(tower, BuildType.Base);
        gridData.cells[0, 0].buildtype = BuildType.Base;
        gridData.cells[0, 1].buildtype = BuildType.Base;
        gridData.cells[1, 0].buildtype = BuildType.Base;
        gridData.cells[1, 1].buildtype = BuildType.Base;

        // The enemy base mirrors this at the far corner, and its death calls PlayerWin.
        tower = Instantiate(basePrefab, transform.position + new Vector3(width - 1.5f, height - 1.5f, 0), Quaternion.identity, transform);
        tower.SetView(Affil.Enemy);
        tower.OnDeath.AddListener(G.main.PlayerWin);
        cellControllers[width - 1, height - 1].CreateBuild(tower, BuildType.Base);
        cellControllers[width - 2, height - 1].CreateBuild(tower, BuildType.Base);
        cellControllers[width - 1, height - 2].CreateBuild(tower, BuildType.Base);
        cellControllers[width - 2, height - 2].CreateBuild(tower, BuildType.Base);
    }

    /// <summary>
    /// Rejects the 3x3 blocks around the starting corners. With width and height 10, cells with x
    /// and y both below 3, or both at least 7, are excluded.
    /// </summary>
    private bool IsCellAllowedForBuilding(CellData cell)
    {
        if (cell.x < 3 && cell.y < 3)
        {
            return false;
        }
        if (cell.x >= width - 3 && cell.y >= height - 3)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Clamps count to the number of available cells, then repeatedly picks a random index, removes
    /// that cell from the list and places the building there. Types other than Tower and Farm only
    /// get their buildtype set, with no object spawned.
    /// </summary>
    private void PlaceBuildings(List<CellData> availableCells, int count, BuildType type)
    {
        count = Mathf.Min(count, availableCells.Count);
        for (int i = 0; i < count; i++)
        {
            var targetIndex = Random.Range(0, availableCells.Count);
            var cell = availableCells[targetIndex];
            availableCells.RemoveAt(targetIndex);
            cell.buildtype = type;

            CellController cellController = GetController(cell);

            Vector3 point = new Vector3(cell.x, cell.y, 0) + transform.position;

            if (type == BuildType.Tower)
            {
                Tower tower = Instantiate(towerPrefab, point, Quaternion.identity, cellController.transform);
                cellController.CreateBuild(tower, type);
            }
            else if (type == BuildType.Farm)
            {
                Farm farm = Instantiate(farmPrefab, point, Quaternion.identity, cellController.transform);
                cellController.CreateBuild(farm, type);
            }
            cellController.SetData(cell);
        }
    }

    /// <summary>
    /// Lists player-zone controllers whose building HasEnemyBuilding(Affil.Enemy) accepts and that
    /// at least one enemy tower can reach. processedBuilds keeps a building spread over several
    /// cells, such as the player base, from being listed more than once.
    /// </summary>
    public List<CellController> GetEnemyAttackTargets()
    {
        List<CellController> targets = new List<CellController>();
        HashSet<BaseBuild> processedBuilds = new HashSet<BaseBuild>(); // Додаємо сет для унікальності будівель

        foreach (var cell in gridData.playerZone)
        {
            if (cell.HasEnemyBuilding(Affil.Enemy)) // Стежимо за тим, що будівля ворога
            {
                CellController controller = GetController(cell);

                // Перевіряємо, чи будівля ще жива та чи є вежі для її атаки
                if (controller.build != null && !processedBuilds.Contains(controller.build))
                {
                    var towersInRange = GetEnemyTowersInRange(cell);
                    if (towersInRange.Count > 0)
                    {
                        processedBuilds.Add(controller.build); // Додаємо будівлю, щоб вона не повторювалась
                        targets.Add(controller); // Додаємо її до списку для атаки
                    }
                }
            }
        }

        return targets; // Повертаємо унікальні будівлі для атаки
    }

    /// <summary>
    /// Same straight-line range test as the player search, but over enemyZone, and it skips cells
    /// whose build is not a Tower.
    /// </summary>
    public List<Tower> GetEnemyTowersInRange(CellData targetCell)
    {
        List<Tower> towers = new List<Tower>();
        foreach (CellData cell in gridData.enemyZone)
        {
            if (cell.buildtype == BuildType.Tower || cell.buildtype == BuildType.Base)
            {
                Tower tower = GetController(cell).build as Tower;
                if (tower != null) // Перевіряємо, чи є вежа
                {
                    float distance = Vector2.Distance(new Vector2(cell.x, cell.y),
                                                      new Vector2(targetCell.x, targetCell.y));
                    if (tower.range >= distance && !towers.Contains(tower))
                    {
                        towers.Add(tower);
                    }
                }
            }
        }
        return towers;
    }

    /// <summary>
    /// Mirrors the player tower build, but the new tower is given the enemy view.
    /// </summary>
    public IEnumerator EnemyBuildTowerCoroutine(CellController obj)
    {

        CellData cell = GetCell(obj);
        gridData.cells[obj.cellData.x, obj.cellData.y].buildtype = BuildType.Tower;
        obj.cellData.buildtype = BuildType.Tower;

        Vector3 point = new Vector3(cell.x, cell.y, 0);
        point += this.transform.position;

        Tower tower = Instantiate(towerPrefab, point, Quaternion.identity, obj.transform);
        obj.CreateBuild(tower, BuildType.Tower);
        tower.SetView(Affil.Enemy);
        obj.ChangeVisual(cell.affil);
        AudioManager.Instance.PlayRockSFX();
        yield return null;

    }

    /// <summary>
    /// True when GetEnemyAttackTargets finds at least one target.
    /// </summary>
    public bool EnemyAttackAvailable()
    {
        var count = GetEnemyAttackTargets().Count;
        if (count > 0)
        {
            return (true);
        }
        else
            return (false);
    }

    /// <summary>
    /// Like the player attack: each enemy tower in range fires in turn, stopping once target.build
    /// is null.
    /// </summary>
    public IEnumerator EnemyAttackCoroutine(CellController target)
    {

        var towers = GetEnemyTowersInRange(target.cellData);
        foreach (var tower in towers)
        {
            if (target.build == null)
            {
                break;
            }
            // потрібно для анімації
            yield return tower.AttackAnimation(new Vector2(target.transform.position.x, target.transform.position.y));
            target.build.TakeDamage(tower.damage);

        }
    }

    /// <summary>
    /// Animated update of one cell from gridData, waited on by the invasion coroutines.
    /// </summary>
    public IEnumerator RefreshCellVisual(int x, int y)
    {
        yield return cellControllers[x, y].SetDataAnimated(gridData.GetCell(x, y));
    }

    /// <summary>
    /// Immediate, non-animated resync of every controller with its gridData cell.
    /// </summary>
    public void RefreshAllCellVisual()
    {
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                cellControllers[x, y].SetData(gridData.GetCell(x, y));
            }
        }
    }

}
