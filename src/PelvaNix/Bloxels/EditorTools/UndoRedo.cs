/*
 * Keeps the undo and redo history as two stacks of commands. Register records a change the caller
 * has already applied. Undo reverses the newest command and moves it to the redo stack, and Redo
 * applies it again and moves it back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools {
    public sealed class UndoRedo {
        Stack<ICommand> _undoCommands;
        Stack<ICommand> _redoCommands;

        public void Clear() {
            _undoCommands.Clear();
            _redoCommands.Clear();
        }

        public UndoRedo() {
            _undoCommands = new Stack<ICommand>();
            _redoCommands = new Stack<ICommand>();
        }

        public void Register(ICommand command) {
            _undoCommands.Push(command);
            // A new change discards the redo history, since those commands followed states that
            // are no longer current.
            _redoCommands.Clear();
        }

        public bool CanUndo() {
            return _undoCommands.Count > 0;
        }

        public bool CanRedo() {
            return _redoCommands.Count > 0;
        }

        public bool Undo() {
            if (_undoCommands.Count > 0) {
                ICommand command = _undoCommands.Pop();
                // UnExecute runs before the push, so if it throws, the command is on neither
                // stack.
                command.UnExecute();
                _redoCommands.Push(command);
                return true;
            }
            return false;
        }

        public bool Redo() {
            if (_redoCommands.Count > 0) {
                ICommand command = _redoCommands.Pop();
                command.Execute();
                _undoCommands.Push(command);
                return true;
            }
            return false;
        }
    }
}
