/*
 * Plays one enemy turn as a coroutine with exactly one kind of action. It builds a tower when the
 * tower count calls for one and an empty enemy cell exists. Otherwise it attacks a random target
 * from the grid. If there are no targets, it expands through two or three invasion steps. Tower
 * counts and free cells come from GridData's zone lists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyController : MonoBehaviour
{
    [SerializeField] GridController grid;

    [SerializeField][Range(0f, 1f)] private float chanceForThirdInvasion = 0.3f;

    public IEnumerator PlayTurn()
    {
        // prima il nemico controlla se deve e puo costruire una torre
        if (ShouldBuildTower() && TryBuildTower())
        {
            // TryBuildTower has already started the build as its own coroutine, so the turn ends
            // without waiting for it.
            yield break;
        }

        var targets = grid.GetEnemyAttackTargets();
        if (targets.Count > 0)
        {
            CellController chosen = targets[Random.Range(0, targets.Count)];
            yield return grid.EnemyAttackCoroutine(chosen);
            yield break;
        }

        yield return PerformInvasions();

    }

    private IEnumerator PerformInvasions()
    {
        int invasionCount = 2;

        // With the default 0.3, about three turns in ten invade three times instead of two.
        if (Random.value < chanceForThirdInvasion)
            invasionCount = 3;

        for (int i = 0; i < invasionCount; i++)
        {
            // The frontier is rebuilt on every step because the previous invasion changed the
            // enemy zone.
            grid.gridData.UpdateEnemyInvasion();

            // The loop stops early once no cell can be reached.
            if (grid.gridData.enemyInvasionZone.Count == 0) yield break;

            yield return grid.EnemyInvasion();
            yield return new WaitForSeconds(0.3f);
        }
    }

    bool ShouldBuildTower()
    {
        int player = CountTowers(Affil.Player);
        int enemy = CountTowers(Affil.Enemy);

        if (enemy == 0) return true;
        // For example, 5 player towers against 1 enemy tower gives a gap of 4, so the enemy
        // builds.
        if ((player - enemy) >= 4) return true;

        return false;
    }
    int CountTowers(Affil affil)
    {
        int count = 0;
        var zone = (affil == Affil.Player)
            ? grid.gridData.playerZone
            : grid.gridData.enemyZone;

        foreach (var cell in zone)
        {
            // Bases count as towers on both sides.
            if (cell.buildtype == BuildType.Tower || cell.buildtype == BuildType.Base)
                count++;
        }
        return count;
    }
    bool TryBuildTower()
    {
        foreach (var cell in grid.gridData.enemyZone)
        {
            // Uses the first empty cell in enemyZone's list order, not a random one.
            if (cell.buildtype == BuildType.None)
            {
                var ctrl = grid.GetController(cell);
                StartCoroutine(grid.EnemyBuildTowerCoroutine(ctrl));
                return true;
            }
        }
        return false;
    }
}
