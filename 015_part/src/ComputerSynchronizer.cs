using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System;
using DBManager;
using DBManager.DatabaseElements;
using System.Management;

//===================================================================================================================================================
sealed class ComputerSynchronizer
{
    readonly DatabaseInstance database;
    //*******************************************************
    public ComputerSynchronizer(DatabaseInstance pActiveDBInstance)
    {
        database = pActiveDBInstance;
    }
    //*******************************************************
    public void AddMissingComputers(IEnumerable<string> names)
    {
        var existing = database.GetComputers();
        var existingNames = new HashSet<string>(existing.Select(computer =>computer.Name.ToLower()));
        foreach (var name in names)
        {
            var newComputer = new Computer(name, Computer.Status.NOT_SET, DateTime.Now, false, DateTime.Now);
            if(!existingNames.Contains(name.ToLower()))
            database.AddOrUpdate(newComputer);
        }
    }
    //*******************************************************
    public ICollection<Computer> GetAllComputers()
    {
        return database.GetComputers();
    }
    //*******************************************************
    public ICollection<Computer> GetComputersByIds(IEnumerable<int> ids)
    {
        return database.GetComputers(ids);
    }
    //*******************************************************
    public void RemoveMissingComputers(IEnumerable<string> names)
    {
        RemoveUnlisted(names, GetAllComputers());
    }
    //*******************************************************
    public void RemoveUnlisted(IEnumerable<string> names, IEnumerable<Computer> computers)
    {
        var listedNames = new HashSet<string>(names.Select(name => name.ToLower()));
        List<Computer> toRemove = new List<Computer>();
        foreach (var computer in computers)
        {
            if (!listedNames.Contains(computer.Name.ToLower()))
            {
                toRemove.Add(computer);
                Trace.WriteLine("B"+computer.Name+"O");
            }
        }
        if (toRemove.Count>0)
        database.RemoveComputers(toRemove);
    }

    //*******************************************************
    public void SaveComputer(Computer computer)
    {
        bool saved = database.AddOrUpdate(computer);
    }
    //*******************************************************
}
//======================================================================================================
