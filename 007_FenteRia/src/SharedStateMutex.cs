using System;
using System.Text;
using System.IO;
using System.Threading;

namespace FenteRia
{
  /// <summary>
  /// Container that shares a serializable structure of type <typeparamref name="T"/> and can be used
  /// asynchronously between processes
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class SharedStateMutex<T> : IDisposable
    where T : Mango.Serialization.IMangoSerializable, new()
  {
    private T state;
    private string path;
    private Stream stream;
    private Mango.Serialization.Serializer serializer;

    /// <summary>
    /// Create shared state with <paramref name="path"/> used as the mutex
    /// </summary>
    /// <param name="path"></param>
    public SharedStateMutex(string path)
    {
      if (string.IsNullOrWhiteSpace(path))
      {
        throw new ArgumentException();
      }

      this.path = path;
    }

    /// <summary>
    /// An open stream is what marks the lock as held. Open sets it and Release clears it, so this
    /// check stays in step with the file lock.
    /// </summary>
    bool IsAcquired() { return this.stream != null; }

    /// <summary>
    /// Get or set the state
    /// </summary>
    /// <exception cref="InvalidOperationException"><see cref="Acquire(int, int)"/> is not
    /// called
    /// </exception>
    public T State
    {
      get
      {
        if (!this.IsAcquired())
        {
          throw new InvalidOperationException();
        }

        return this.state;
      }

      set
      {
        if (!this.IsAcquired())
        {
          throw new InvalidOperationException();
        }

        this.state = value;
      }
    }

    /// <summary>
    /// Acquire mutex and initialize object/file if it doesn't exist
    /// </summary>
    /// <param name="timeout">
    /// Time in milliseconds to wait until retry
    /// </param>
    /// <param name="retries">
    /// Retries used to acquire the mutex
    /// </param>
    /// <returns>
    /// True, if mutex was acquired
    /// </returns>
    /// <exception cref="ArgumentException"/>
    /// <exception cref="InvalidOperationException"/>
    /// <exception cref="PathTooLongException"/>
    /// <exception cref="DirectoryNotFoundException"/>
    public bool Acquire(int timeout = 10, int retries = 10)
    {
      // Both values must be positive. With the defaults there are up to 10 attempts 10 ms apart,
      // roughly 100 ms, before giving up.
      if (timeout <= 0 || retries <= 0)
      {
        throw new ArgumentException();
      }

      // A second Acquire while holding the lock throws instead of opening the file again.
      if (this.IsAcquired())
      {
        throw new InvalidOperationException();
      }

      for (int i = 0; i < retries; ++i)
      {
        try
        {
          this.Open();
          if (this.IsAcquired())
          {
            return true;
          }
        }
        catch (IOException ex)
        {
          // If the mutex exists, the Open will fail, and we wait until we can retry.
          if (ex is PathTooLongException || ex is DirectoryNotFoundException)
          {
            // Re-throw
            throw;
          }

          // Any other IO error, such as a sharing violation while another process holds the file,
          // counts as busy and is retried after the wait.
          Thread.Sleep(timeout);
        }
      }

      // Every attempt failed, so the lock is not held and State keeps throwing.
      return false;
    }

    void Open()
    {
      // Create file and pass in FileShare.None which prevents any other process
      this.stream = File.Open(this.path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);

      // An empty file means no state has been saved yet, so a fresh T starts the session.
      if (this.stream.Length == 0)
      {
        // Uninitialized file
        this.state = new T();
      }
      else
      {
        try
        {
          using (new Mango.Serialization.Serializer.InvariantLocale())
          {
            // Kept in a field so Release can dispose it. It stays null when the file was empty.
            this.serializer = new Mango.Serialization.Serializer(this.stream);
            this.state = this.serializer.Deserialize<T>(StringResources.GetString(-2074092600));
          }
        }
        catch
        {
          if (this.serializer != null)
          {
            this.serializer.Dispose();
          }

          this.stream.Dispose();
          this.serializer = null;
          this.stream = null;
          throw;
        }
      }
    }

    /// <summary>
    /// Release/unlock the mutex
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    public void Release()
    {
      if (!this.IsAcquired())
      {
        throw new InvalidOperationException();
      }

      // Rewrites from the start and then cuts the file at the end of the new data, so a shorter
      // state leaves none of the old bytes behind.
      this.stream.Seek(0, SeekOrigin.Begin);
      Mango.Serialization.Serializer.SerializeToStream(this.stream, this.state, StringResources.GetString(-2074092600));
      this.stream.SetLength(this.stream.Position);
      if (this.serializer != null)
      {
        this.serializer.Dispose();
      }

      // Closing the stream drops the exclusive lock. Nulling the fields lets the next Acquire run.
      this.stream.Dispose();
      this.serializer = null;
      this.stream = null;
    }

    /// <summary>
    /// Release the stream if the mutex is acquired
    /// </summary>
    public void Dispose()
    {
      if (this.IsAcquired())
      {
        // Disposing saves the current state to the file, just as Release does.
        this.Release();
      }
    }
  }
}
