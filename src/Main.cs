using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Основний контролер гри, що керує ходами гравців та перемогою/поразкою.
/// </summary>
public class Main : MonoBehaviour
{

    public PlayerController playerController;
    public EnemyController enemyController;

    private bool isTutorialComplete;
    public GameObject tutorial;
    public GameObject win;
    public GameObject lose;
    public GameObject pause;


    private bool isGameFinished;

    private void Awake()
    {
        // Set in Awake because GridController.SpawnObjects reads G.main during its Start, and
        // every Awake runs before any Start.
        G.main = this;
    }

    private void Start()
    {
        // The pause flag is static, so it is reset here; otherwise a paused state would carry over
        // when Again reloads the scene.
        G.isGamePaused = false;
        pause.SetActive(false);
        win.SetActive(false);
        lose.SetActive(false);
        if (!isTutorialComplete)
        {
            tutorial.SetActive(true);
            tutorial.transform.position = transform.position;
        }
        playerController = GetComponent<PlayerController>();
        enemyController = GetComponent<EnemyController>();
        StartCoroutine(TurnLoop());
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            pauseBut();
        }
    }

    public void pauseBut()
    {
        G.isGamePaused = !G.isGamePaused;
        pause.SetActive(G.isGamePaused);
    }

    /// <summary>
    /// Завершує туторіал та дозволяє гравцю починати свій хід.
    /// </summary>
    public void CompleteTutorial()
    {
        // The panel drifts up 100 units over 20 seconds and is hidden afterwards. The flag is set
        // right away, so turns start without waiting for the tween.
        tutorial.transform.DOMove(tutorial.transform.position + Vector3.up * 100, 20).OnComplete(() =>
        {
            tutorial.SetActive(false);
        });
        isTutorialComplete = true;
    }

    public void Again() => SceneManager.LoadScene(SceneManager.GetActiveScene().name);

    /// <summary>
    /// Основний цикл гри, що чергує ходи гравця та ворога.
    /// </summary>
    private IEnumerator TurnLoop()
    {
        while (!isTutorialComplete)
        {
            yield return new WaitForFixedUpdate();
        }
        while (!isGameFinished)
        {
            yield return PlayerTurn();
            yield return new WaitForSeconds(0.8f);
            // This stops the enemy from moving after a win or loss during the player's turn. After
            // an enemy turn that ends the game, income is still counted once before the loop
            // condition stops it.
            if (isGameFinished) yield break;

            yield return EnemyTurn();
            yield return new WaitForSeconds(1f);
            // Farm income comes after every enemy turn, so the first income arrives only after a
            // full round.
            yield return playerController.CountResource();
        }
    }

    /// <summary>
    /// Виконує хід гравця, чекає його завершення та переходить до наступного кроку.
    /// </summary>
    private IEnumerator PlayerTurn()
    {
        playerController.BeginTurn();
        // Polls every frame until an action or a skip sets the flag.
        while (!playerController.IsTurnFinished)
        {
            yield return null;
        }
        playerController.EndTurn();
    }

    /// <summary>
    /// Виконує хід ворога.
    /// </summary>
    private IEnumerator EnemyTurn()
    {
        yield return enemyController.PlayTurn();
    }

    /// <summary>
    /// Оголошує перемогу гравця.
    /// </summary>
    public void PlayerWin()
    {
        isGameFinished = true;
        win.SetActive(true);
    }


    /// <summary>
    /// Оголошує поразку гравця.
    /// </summary>
    public void PlayerLose()
    {
        isGameFinished = true;
        lose.SetActive(true);
    }

    public void Qu()
    {
        Application.Quit();
    }
}
