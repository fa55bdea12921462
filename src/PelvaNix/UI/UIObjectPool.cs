/*
 * Preallocates a fixed number of prefab instances and hands them out and back through a stack.
 * Initialize chooses one of two modes. ObjectActivation keeps every object in one container and
 * toggles it active, while ContainerSwap leaves objects active and reparents them between a
 * dormant and an active container. The mode is stored as the spawn and despawn delegates, so Spawn
 * and DeSpawn work the same way in both modes, and Expand adds instances after setup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.UI
{
    public class UIObjectPool : MonoBehaviour
    {
        /// <summary>
        /// Set in the inspector or through TrySetMaxObjects before Initialize; a value of 5 creates
        /// five instances.
        /// </summary>
        [SerializeField] private int _maxObjects;

        private GameObject _prefab;
        private Transform _dormantContainer;
        private Transform _activeContainer;

        public int MaxObjects { get => _maxObjects; }
        public int StackCount { get => _stack.Count; }

        private Type _type;

        private Action<GameObject> _spawnAction;
        private Action<GameObject> _deSpawnAction;

        private Stack<GameObject> _stack;

        public enum Type
        {
            ContainerSwap,
            ObjectActivation
        }

        public virtual void Initialize(GameObject prefab, Transform activeContainer)
        {
            _type = Type.ObjectActivation;
            _dormantContainer = activeContainer;
            _activeContainer = activeContainer;
            _prefab = prefab;

            _spawnAction = Activate;
            _deSpawnAction = DeActivate;

            // Objects are instantiated in the active container and deactivated here.
            CreateObjects(_activeContainer);
            foreach (GameObject go in _stack)
            {
                DeActivate(go);
            }
        }

        public virtual void Initialize(GameObject prefab, Transform dormantContainer, Transform activeContainer)
        {
            _type = Type.ContainerSwap;
            _dormantContainer = dormantContainer;
            _activeContainer = activeContainer;
            _prefab = prefab;

            _spawnAction = MoveToActiveContainer;
            _deSpawnAction = MoveToDormantContainer;

            CreateObjects(_dormantContainer);
        }


        /// <summary>
        /// Once either Initialize has set the delegates, the count is locked, because the stack has
        /// already been filled.
        /// </summary>
        public bool TrySetMaxObjects(int count)
        {
            if (_spawnAction != null || _deSpawnAction != null)
            {
                Debug.LogError("Cannot Set Max Objects after the pool has already been initialized");
                return false;
            }

            _maxObjects = count;
            return true;
        }
        private void CreateObjects(Transform parent)
        {
            _stack = new Stack<GameObject>(_maxObjects);

            for (int i = 0; i < _maxObjects; i++)
            {
                GameObject go = Instantiate(_prefab, parent);
                go.transform.localScale = Vector3.one;

                _stack.Push(go);
            }
        }
        public void Expand(int objectsToAddToExistingPool)
        {
            for (int i = 0; i < objectsToAddToExistingPool; i++)
            {
                // New objects go to the dormant container, and are deactivated in
                // ObjectActivation mode.
                GameObject go = Instantiate(_prefab, _dormantContainer);
                go.transform.localScale = Vector3.one;
                if (_type == Type.ObjectActivation)
                {
                    DeActivate(go);
                }

                _stack.Push(go);
            }
        }

        /// <summary>
        /// Pops the most recently returned object, last in first out. On an empty stack, Stack.Pop
        /// throws InvalidOperationException, so check StackCount first.
        /// </summary>
        public virtual GameObject Spawn()
        {
            GameObject go = _stack.Pop();
            _spawnAction(go);

            return go;
        }
        /// <summary>
        /// The stack accepts whatever is pushed, so each spawned object must be returned exactly
        /// once.
        /// </summary>
        public virtual void DeSpawn(GameObject go)
        {
            _deSpawnAction(go);
            _stack.Push(go);
        }
        /// <summary>
        /// SetParent keeps the world transform, so the scale is reset to one and z is zeroed while
        /// x and y are kept.
        /// </summary>
        private void MoveToActiveContainer(GameObject go)
        {
            go.transform.SetParent(_activeContainer);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y, 0);
        }
        private void MoveToDormantContainer(GameObject go)
        {
            go.transform.SetParent(_dormantContainer);
        }
        private void Activate(GameObject go)
        {
            go.SetActive(true);
        }
        private void DeActivate(GameObject go)
        {
            go.SetActive(false);
        }
    }
}
