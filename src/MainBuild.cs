/*
 * Animates a tower's attack toward a world point. If the cannon object is active, it rotates and
 * fires a projectile prefab. Otherwise, if the laser cannon is active, it rotates and stretches a
 * laser root by scaling. Both paths use DOTween and wait for the main tweens, so a caller yielding
 * on AttackAnimation resumes once the shot lands. MainBuild is a Tower that adds nothing of its
 * own.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

// main build rappresenta le build che sono non utilizzabili dall'avversario e che sono dedicate alla difesa
public class MainBuild : Tower
{
}

public class Tower : BaseBuild
{
    // range
    // danno
    public int range;
    public int damage;

    [Header("Laser Settings")]
    [SerializeField] float laserDuration = 0.3f;
    [SerializeField] float rotationDuration = 0.2f;
    [SerializeField] float laserWidth = 0.1f;
    [SerializeField] float maxWidthMultiplier = 2f;
    [SerializeField] AnimationCurve widthCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    [SerializeField] Gradient laserColor = new Gradient();

    public GameObject firePoint;

    public GameObject canon;

    public GameObject laserCanon;
    public Transform laserRoot;
    public Transform laserFirePoint;
    [SerializeField] LineRenderer laserRenderer;
    public float projectileSpeed = 10f;
    public float rotateDuration = 0.15f;
    public float laserFadeOutDuration;

    public GameObject projectilePrefab;

    /// <summary>
    /// The cannon is checked first. If neither cannon is active, the coroutine ends at once with no
    /// effect.
    /// </summary>
    public IEnumerator AttackAnimation(Vector2 target)
    {
        if (canon.gameObject.activeInHierarchy)
        {
            Debug.Log("Canon");
            Vector2 dir = target - (Vector2)canon.transform.position;
            // Atan2 measures from +x, and 90 is added. A target straight to the right gives 90°,
            // and one straight above gives 180°.
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + 90;

            var rot = canon.transform.DORotate(new Vector3(0f, 0f, angle), rotateDuration)
               .SetEase(Ease.OutQuad);
            yield return rot.WaitForCompletion();


            var proj = Instantiate(projectilePrefab, firePoint.transform.position, Quaternion.identity);
            AudioManager.Instance.PlayCanonSFX();

            float dist = Vector2.Distance(firePoint.transform.position, target);
            // Duration comes from distance, so the speed is constant. For example, 5 units at 10
            // gives 0.5 s.
            float moveDuration = dist / projectileSpeed;

            var move = proj.transform.DOMove(target, moveDuration)
                .SetEase(Ease.Linear);
            yield return move.WaitForCompletion();

            // The projectile is removed only after it arrives, so waiting callers see the whole
            // flight.
            Destroy(proj);
        }
        else if(laserCanon.activeInHierarchy)
        {
            // 1) calcolo angolo verso target
            Vector2 dir = target - (Vector2)laserCanon.transform.position;
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + 90;

            yield return laserCanon.transform
                     .DORotate(new Vector3(0f, 0f, angle), rotateDuration)
                     .SetEase(Ease.OutQuad)
                     .WaitForCompletion();

            // 2) attiva laserRoot SOLO ora e posizionalo
            laserRoot.gameObject.SetActive(true);
            laserRoot.position = laserFirePoint.transform.position;
            // The root is turned a further 90° beyond the barrel's rotation.
            laserRoot.rotation = Quaternion.Euler(0f, 0f, angle + 90f);

            // 3) calcola lunghezza e parte con larghezza sottile
            float length = Vector2.Distance(laserFirePoint.transform.position, target)-0.5f;
            float initW = 0.05f;      // inizio sottilissimo
            float maxW = laserWidth;  // larghezza target finale

            // The x scale starts at 0, so the beam grows out from the fire point.
            laserRoot.localScale = new Vector3(0f, initW, 1f);

            AudioManager.Instance.PlayLaserSFX();
            var seq = DOTween.Sequence();
            // Both scale tweens are joined, so they run together over laserDuration.
            seq.Join(
              laserRoot.DOScaleX(length, laserDuration)
                       .SetEase(Ease.OutCubic)
            );
            seq.Join(
              laserRoot.DOScaleY(maxW, laserDuration)
                       .SetEase(Ease.OutQuad)
            );

            yield return seq.WaitForCompletion();


            // This fade is not awaited, so the coroutine returns while the beam is still
            // shrinking. The root is deactivated when the fade completes.
            laserRoot.DOScaleY(0f, laserFadeOutDuration)
                     .SetEase(Ease.InQuad)
                     .OnComplete(() => laserRoot.gameObject.SetActive(false));
        }
    }


}
