using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
/// <summary>
/// A building can span several cells. Each cell registers through SetController so that Death can
/// clear every one of them.
/// </summary>
public abstract class BaseBuild : MonoBehaviour
{
    public float maxHP;
    public float HP;

    public ParticleSystem damageVFX; // effetto danno

    public Image Bar; // immagine della barra della vita

    public UnityEvent OnDeath; // messo in base build perchè potenzialmente ogni build potrebbe aver bisogno di una funzione oncleath 
    // per esempio farm e case 

    public List<CellController> cellController = new List<CellController>();

    public GameObject playerView, enemyView, neutralView; // Ogni edifico ha diversi stati, uno per ogni affil

    public void SetController(CellController controller)
    {
        cellController.Add(controller);
    }

    //in base all'affil setta la visual

    public void SetView(Affil affil)
    {
        playerView.SetActive(affil == Affil.Player);
        enemyView.SetActive(affil == Affil.Enemy);
        neutralView.SetActive(affil == Affil.None);
    }


    // funzioni base che vengono utilizzate un po tra tutte le main, quindi le metto qui 

    public virtual void TakeDamage(int damage)
    {
        AudioManager.Instance.PlayDamageSFX();
        Instantiate(damageVFX, transform.position, Quaternion.identity).Play();

        // HP is clamped at 0, so the bar never goes negative and Death fires when HP hits exactly
        // 0.
        HP = Mathf.Max(0, HP -damage);
        UpdateHealthBar();

        if ( HP == 0)
        {
            Death();
        }
    }
    public virtual void Death()
    {
        foreach (var cell in cellController)
        {
            cell.cellData.buildtype = BuildType.None;
            cell.build = null;
        }

        OnDeath?.Invoke();
        // Listeners are removed right after firing, so they cannot run a second time.
        OnDeath?.RemoveAllListeners();
        Destroy(gameObject);
    }

    public virtual void UpdateHealthBar()
    {
        // maxHP must be non-zero, or the fill becomes NaN or infinite.
        Bar.fillAmount = HP / maxHP;
    }
}
