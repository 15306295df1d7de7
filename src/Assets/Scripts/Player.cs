using System;

/// <summary>
/// The player's state: cash, energy (hours), employee engagement and management involvement.
/// </summary>
[Serializable]
public class Player
{
    int cash;
    int energy;

    public int MaxEnergy;
    public int EmployeeEngagement;
    public int ManagementInvolvement;

    /// <summary>
    /// Raised with the new value whenever Cash is set.
    /// </summary>
    public event Action<int> CashChanged;

    /// <summary>
    /// Raised with the new value whenever Energy is set.
    /// </summary>
    public event Action<int> EnergyChanged;

    public int Cash
    {
        get { return cash; }
        set
        {
            cash = value;
            if (CashChanged != null)
                CashChanged(cash);
        }
    }

    public int Energy
    {
        get { return energy; }
        set
        {
            energy = value;
            if (EnergyChanged != null)
                EnergyChanged(energy);
        }
    }

    /// <summary>
    /// Spends the energy if the player has that much; otherwise spends nothing and returns false.
    /// </summary>
    public bool TrySpendEnergy(int amount)
    {
        if (Energy < amount)
            return false;

        Energy -= amount;
        return true;
    }

    public void SpendCash(int amount)
    {
        Cash -= amount;
    }
}
