using UnityEngine;
using System.Collections.Generic;

/*! \brief Keeps the running scene's entities by key : the dialog's NPCs or the level's cells */
public class EntityManager
{
	private static EntityManager m_instance = null;
	
	private Dictionary<string, Entity> m_entities = new Dictionary<string, Entity>(); /**< Entities by key */
	
	public static EntityManager Instance
	{
		get
		{
			if( m_instance == null )
				m_instance = new EntityManager();
			return( m_instance );
		}
	}
	
	public void AddEntity( string sKey, Entity entity )
	{
		m_entities[sKey] = entity;
	}
	
	/*! The entity, null when there is no such key */
	public Entity GetEntity( string sKey )
	{
		Entity entity;
		m_entities.TryGetValue( sKey, out entity );
		return( entity );
	}
	
	public Dictionary<string, Entity> GetEntities()
	{
		return( m_entities );
	}
	
	/*! Forget the entities and destroy their objects */
	public void ClearEntities()
	{
		foreach( Entity entity in m_entities.Values )
		{
			if( entity != null )
				Object.Destroy( entity.gameObject );
		}
		m_entities.Clear();
	}
	
	/*! Each entity's frame */
	public void Update()
	{
		foreach( Entity entity in m_entities.Values )
			entity.UpdateState();
	}
	
	/*! Each active cell takes fDose of a whole dose */
	public void PillAdministration( float fDose )
	{
		foreach( Entity entity in m_entities.Values )
		{
			Cell cell = entity as Cell;
			if( cell != null && cell.Active )
				cell.PillAdministration( fDose );
		}
	}
}
