using UnityEngine;

/// <summary>
/// A farm never takes damage or dies. Its yield is the base plus the bonus, for example 3 + 2 = 5.
/// </summary>
public class Farm : BaseBuild
{

    public int resourceAdd; // il numero di risorse che aggiunge
    public int resourseBonus;

    public int GetResValue()
    {
        return resourceAdd + resourseBonus;
    }

    // la farm non prende danni e non puo morire

    public override void Death()
    {
       
    }

    public override void TakeDamage(int damage)
    {
      
    }

    public override void UpdateHealthBar()
    {
       
    }
}
