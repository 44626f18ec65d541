/*
 * Turns the player's mouse clicks into one action per turn and manages the resource count. Main
 * calls BeginTurn, waits until IsTurnFinished, then calls EndTurn. In between, a click on a cell
 * runs the selected action if GridController allows it, clearing isPlayerTurn right away so
 * further clicks are ignored and setting IsTurnFinished only after the grid coroutine completes.
 * Build prices are deducted before building, while farm income is added by CountResource after
 * each coin animation ends.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Action for the next click; each Set*Action method changes it and updates the cursor objects.
    /// </summary>
    public ActionType curentAction;
    public GridController grid;
    public GameObject TowerPrefab;
    public bool isPlayerTurn;
    public bool IsTurnFinished;
    /// <summary>
    /// Spent up front by builds and raised by ResAnimator as farm income arrives.
    /// </summary>
    public int resource;
    [SerializeField] private TextMeshProUGUI resText;
    public int towerPrice = 20;
    public int templePrice = 30;
    public GameObject invaseCurs;
    public GameObject attackCurs;
    public GameObject towerCurs;
    public GameObject templeCurs;
    [Header("Res Animation")]
    [SerializeField] private GameObject resPrefab;
    [SerializeField] private float firstStageHeight = 0.7f;
    [SerializeField] private float firstStageDuration = 0.8f;
    [SerializeField] private Ease firstStageEase = Ease.OutQuad;

    private void Start()
    {
        curentAction = ActionType.Invasion;
        UpdateResUI();
        UpdateButtonUI();
    }

    /// <summary>
    /// Only the cursor object matching curentAction stays active.
    /// </summary>
    private void UpdateButtonUI()
    {
        invaseCurs.SetActive(curentAction == ActionType.Invasion);
        attackCurs.SetActive(curentAction == ActionType.Attack);
        towerCurs.SetActive(curentAction == ActionType.BuildTower);
        templeCurs.SetActive(curentAction == ActionType.BuildTemple);
    }

    private void Update()
    {
        // Clicks count only while isPlayerTurn is true, which BeginTurn sets and each started
        // action clears.
        if (isPlayerTurn && Input.GetMouseButtonDown(0))
        {
            CellController cell = grid.TrySelectController();
            if (cell != null)
            {
                switch (curentAction)
                {
                    case ActionType.Invasion:
                        if (grid.PlayerInvasionAvailable(cell))
                        {
                            StartCoroutine(Invasion(cell));
                        }
                        break;
                    case ActionType.Attack:
                        if (grid.PlayerAttackAvailable(cell))
                        {
                            Debug.Log("pre-atack");
                            StartCoroutine(Attack(cell));
                        }
                        break;
                    case ActionType.BuildTower:
                        // With resource 25 a tower at price 20 is allowed, but a temple at 30 is
                        // not.
                        if (grid.BuildAvailable(cell, Affil.Player) && towerPrice <= resource)
                        {
                            StartCoroutine(BuildTower(cell));
                        }
                        break;
                    case ActionType.BuildTemple:
                        if (grid.BuildAvailable(cell, Affil.Player) && templePrice <= resource)
                        {
                            StartCoroutine(BuildTemple(cell));
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Scans rows from bottom to top. For each player-owned farm it plays a sound and starts a
    /// separate animation carrying that farm's value, waiting 0.05 s between farms. It does not
    /// wait for those animations, so resource rises only as each one ends, firstStageDuration after
    /// it started.
    /// </summary>
    public IEnumerator CountResource()
    {
        for (int y = 0; y < grid.height; y++)
        {
            for (int x = 0; x < grid.width; x++)
            {
                var cell = grid.gridData.cells[x, y];
                if (cell.buildtype == BuildType.Farm && cell.affil == Affil.Player)
                {
                    CellController controller = grid.GetController(cell);
                    int val = (controller.build as Farm).GetResValue();
                    AudioManager.Instance.PlayResSFX();
                    StartCoroutine(ResAnimator(Instantiate(resPrefab, controller.transform.position, Quaternion.identity), resText.transform, val));
                    yield return new WaitForSeconds(0.05f);
                }
            }
        }
        yield return null;
    }

    /// <summary>
    /// Lifts the spawned object by firstStageHeight, destroys it, and only then adds val and
    /// refreshes the text.
    /// </summary>
    private IEnumerator ResAnimator(GameObject res, Transform targetPoint, int val)
    {
        Vector3 point = res.transform.position + Vector3.up * firstStageHeight;
        yield return res.transform.DOMove(point, firstStageDuration).SetEase(firstStageEase).WaitForCompletion();
        Destroy(res);
        resource += val;
        UpdateResUI();
    }

    public void UpdateResUI()
    {
        resText.text = resource.ToString();
    }

    /// <summary>
    /// Ends the turn without acting, letting Main's PlayerTurn loop move on.
    /// </summary>
    public void SkipTurn()
    {
        isPlayerTurn = false;
        IsTurnFinished = true;
    }

    /// <summary>
    /// StartCoroutine runs this up to its first yield at once, so isPlayerTurn is already false
    /// before the next Update and no second click can start another action. The price is deducted
    /// before building.
    /// </summary>
    private IEnumerator BuildTemple(CellController obj)
    {
        isPlayerTurn = false;
        resource -= templePrice;
        UpdateResUI();
        yield return grid.BuildTempleCoroutine(obj);
        IsTurnFinished = true;
    }

    /// <summary>
    /// Same ordering as BuildTemple, using the tower price.
    /// </summary>
    private IEnumerator BuildTower(CellController obj)
    {
        isPlayerTurn = false;
        resource -= towerPrice;
        UpdateResUI();

        yield return grid.BuildTowerCoroutine(obj);
        IsTurnFinished = true;
    }

    /// <summary>
    /// Attack and Invasion follow the same pattern at no cost.
    /// </summary>
    private IEnumerator Attack(CellController obj)
    {
        isPlayerTurn = false;
        yield return grid.PlayerAttackCoroutine(obj);
        IsTurnFinished = true;
    }

    private IEnumerator Invasion(CellController obj)
    {
        isPlayerTurn = false;
        yield return grid.PlayerInvasionCoroutine(obj);
        // The invasion sound plays only after the invaded cell's animated refresh finishes.
        AudioManager.Instance.PlayPlayerInvasion();
        IsTurnFinished = true;
    }

    /// <summary>
    /// Починає хід гравця і дозволяє взаємодію з інтерфейсом.
    /// </summary>
    public void BeginTurn()
    {
        isPlayerTurn = true;
        IsTurnFinished = false;
    }

    /// <summary>
    /// Завершує хід гравця та вимикає взаємодію з інтерфейсом.
    /// </summary>
    public void EndTurn()
    {
        isPlayerTurn = false;
        IsTurnFinished = true;
    }

    /// <summary>
    /// Задає певну дію, яку зможе виконати гра при кліку
    /// </summary>
    public void SetInvasionAction()
    {
        curentAction = ActionType.Invasion;
        UpdateButtonUI();
    }

    public void SetAttackAction()
    {
        curentAction = ActionType.Attack;
        UpdateButtonUI();
    }

    public void SetBuildTowerAction()
    {
        curentAction = ActionType.BuildTower;
        UpdateButtonUI();
    }

    public void SetBuildTempleAction()
    {
        curentAction = ActionType.BuildTemple;
        UpdateButtonUI();
    }

    
}
