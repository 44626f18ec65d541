/*
 * Displays one grid cell. It holds that cell's CellData and any building on it, and shows the
 * neutral, player or enemy visual that matches the cell's affiliation, then passes the same
 * affiliation to the building's view. SetData switches at once. SetDataAnimated stores the data
 * first and swaps the visual partway through a DOTween bounce.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CellController : MonoBehaviour
{
    public CellData cellData;

    public GameObject neutralVisual;
    public GameObject playerVisual;
    public GameObject enemyVisual;
    public ParticleSystem curseParticle;
    public GameObject highlight;

    /// <summary>
    /// Assigned by CreateBuild. BaseBuild.Death sets it back to null on every cell the building
    /// registered with.
    /// </summary>
    public BaseBuild build;

    // Questa variabile salva la posizione originale della cella
    private Vector3 originalPos;
    private Tween currentTween;

    private void Awake()
    {
        // Salviamo la posizione originale ALLINIZIO
        originalPos = transform.localPosition;
    }
    public void CreateBuild(BaseBuild baseBuild, BuildType buildType)
    {
        cellData.buildtype = buildType;

        build = baseBuild;

        // A building placed across several cells gets each cell's controller added to its list, so
        // its death clears all of them.
        build.SetController(this);
    }

    public void SetOrder(int ord)
    {
        // All three visuals get the same order, so whichever one is active sorts the same.
        neutralVisual.GetComponent<SpriteRenderer>().sortingOrder = ord;
        playerVisual.GetComponent<SpriteRenderer>().sortingOrder = ord;
        enemyVisual.GetComponent<SpriteRenderer>().sortingOrder = ord;
    }

    #region Animation

    public IEnumerator SetDataAnimated(CellData data)
    {
        // The data changes immediately, but the visual only changes when the return move starts.
        cellData = data;

        yield return PlayBounceChangeVisual(data.affil);
    }

    #endregion
    public void SetData(CellData data)
    {
        cellData = data;
        ChangeVisual(data.affil);
    }
    public void HighlightCell()
    {
        highlight.SetActive(true);
    }

    public void UnHighlightCell()
    {
        highlight.SetActive(false);
    }
    public void ChangeVisual(Affil affil)
    {

        neutralVisual.SetActive(affil == Affil.None);
        playerVisual.SetActive(affil == Affil.Player);
        enemyVisual.SetActive(affil == Affil.Enemy);


        if (build != null)
        {
          build?.SetView(affil);
        }
    }

    public IEnumerator PlayBounceChangeVisual(Affil affil)
    {
        // Se c'è un tween precedente, killalo
        currentTween?.Kill(false);

        float moveUpDuration = 0.3f;
        float moveBackDuration = moveUpDuration / 2;

        // For example, from (2, 3, 0) the cell dips to (2, 2.9, 0) in 0.3 s, then bounces back in
        // 0.15 s.
        Vector3 bounceTarget = originalPos + Vector3.down * 0.1f;

        currentTween = transform.DOLocalMove(bounceTarget, moveUpDuration).SetEase(Ease.OutQuad)
            .OnComplete(() =>
            {
                transform.DOLocalMove(originalPos, moveBackDuration).SetEase(Ease.OutBounce)
                .OnStart(() =>
                {
                    // Cambia visual all'inizio del ritorno
                    ChangeVisual(affil);
                })
                .OnComplete(() =>
                {
                    if(affil == Affil.Enemy)
                    {
                        if (curseParticle)
                        {
                            // Only cells turning Enemy spawn the curse particle, and only if one
                            // is assigned.
                            Instantiate(curseParticle, transform.position, Quaternion.identity).Play();
                        }
                    }

                });

            });

        // Yields a single frame and does not wait for the tweens, so the caller carries on while
        // the roughly 0.45 s bounce is still running.
        yield return null;
    }
}
