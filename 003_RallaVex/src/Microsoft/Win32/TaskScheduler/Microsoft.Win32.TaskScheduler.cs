using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml.Serialization;

namespace Microsoft.Win32.TaskScheduler
{
	/// <summary>
	/// Specifies flags that control the security and login method when accessing or registering a task.
	/// </summary>
	[DefaultValue(TaskCreation.CreateOrUpdate)]
	public enum TaskCreation
	{
		/// <summary>The Task Scheduler registers the task as a new task.</summary>
		Create = 0x02,
		/// <summary>The Task Scheduler either registers the task as a new task or as an updated version if the task already exists.</summary>
		CreateOrUpdate = 0x02 | 0x04,
		/// <summary>The Task Scheduler disables the existing task.</summary>
		Disable = 0x08,
		/// <summary>The Task Scheduler does not allow users, other than the task creator, to access the task.</summary>
		DontAddPrincipalAce = 0x10,
		/// <summary>The Task Scheduler does not add a new trigger to the task. Some properties of the task are set in response to registration information from the task's trigger. Specifying this flag prevents this behavior.</summary>
		IgnoreRegistrationTriggers = 0x20,
		/// <summary>The Task Scheduler updates an existing task. If a task does not exist with the same name, the call fails.</summary>
		Update = 0x04,
		/// <summary>The Task Scheduler validates a task but does not register it, change it, or provide a handle for it. It does return an IRegisteredTask object if validation was successful.</summary>
		ValidateOnly = 0x01
	}

	/// <summary>
	/// Specifies how the Task Scheduler handles existing instances of the task when it starts a new instance of the task.
	/// </summary>
	[DefaultValue(TaskInstancesPolicy.IgnoreNew)]
	public enum TaskInstancesPolicy
	{
		/// <summary>Starts a new instance of the task while an existing instance of the task is running.</summary>
		Parallel = 0,
		/// <summary>Starts a new instance of the task after all other instances of the task are complete.</summary>
		Queue = 1,
		/// <summary>Does not start a new instance if any other are running.</summary>
		IgnoreNew = 2,
		/// <summary>Stops any other running instances and starts a new one.</summary>
		StopExisting = 3
	}

	/// <summary>Values indicate the version of a task created with the ITaskService interface.</summary>
	public enum TaskCompatibility
	{
		/// <summary>The task will be visible in the Task Scheduler UI in Windows XP and in the Task Scheduler 1.0 API.</summary>
		AT = 0,
		/// <summary>The task is compatible with the Task Scheduler 1.0 API and in the Task Scheduler UI in Windows XP, but only the applicable properties set by the Task Scheduler 2.0 interface will be available to the application. In the Task Scheduler UI, triggers for multisession tasks will not be visible, although existing triggers from multisession tasks will still be active.</summary>
		V1 = 1,
		/// <summary>The task will have all of the new functionality available in Windows Vista and in Windows Server 2008, but will not be backward compatible.</summary>
		V2 = 2,
		/// <summary>For Windows 8, task will have 2.1 version features.</summary>
		V2_1 = 3,
		/// <summary>For Windows 8.1, task will have 2.2 version features.</summary>
		V2_2 = 4,
		/// <summary>For Windows 10, task will have 2.3 version features.</summary>
		V2_3 = 5,
	}

	/// <summary>
	/// The numbers follow the Task Scheduler 2.0 action types. The gaps between them are part of
	/// those values, so members must not be renumbered.
	/// </summary>
	public enum TaskActionType
	{
		Execute = 0,
		/// <summary>
		/// A ComHandler action's handler reports progress and completion through
		/// ITaskHandlerStatus.
		/// </summary>
		ComHandler = 5,
		SendEmail = 6,
		ShowMessage = 7,
	}

	/// <summary>Provides the methods used by a COM handler to report its status and completion to the Task Scheduler.</summary>
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), SuppressUnmanagedCodeSecurity, Guid("EAEC7A8F-27A0-4DDC-8675-14726A01A38A")]
	public interface ITaskHandlerStatus
	{
		// Updates the percentage of completion and the current status of the task.
		void UpdateStatus([In] short percentComplete, [In, MarshalAs(UnmanagedType.BStr)] string statusMessage);

		// Called by Task Scheduler when the COM handler has completed.
		void TaskCompleted([In, MarshalAs(UnmanagedType.Error)] int taskErrCode);
	}

	/// <summary>
	/// The PowerShellActionPlatformOption enumeration defines the available options for requiring a PowerShell host environment.
	/// </summary>
	[FlagsAttribute]
	public enum PowerShellActionPlatformOption
	{
		/// <summary>The PowerShell host environment will not execute, regardless of whether it is installed.</summary>
		Never = 0,

		/// <summary>Windows PowerShell 1.0 will execute, if it is installed. If not, the task will fail.</summary>
		Version1 = 1,

		/// <summary>Windows PowerShell 2.0 will execute, if it is installed. If not, the task will fail.</summary>
		Version2 = 2,

		/// <summary>Windows PowerShell 1.0 will execute, if it is installed. Otherwise, Windows PowerShell 2.0 will execute, if it is installed. If neither are installed, the task will fail.</summary>
		All = 3
	}

	/// <summary>
	/// Enumerates the quick triggers that can be passed to the TaskService.AddTask() method.
	/// </summary>
	public enum QuickTriggerType
	{
		/// <summary>
		/// A boot trigger.
		/// </summary>
		Boot,
		/// <summary>
		/// An idle trigger.
		/// </summary>
		Idle,
		/// <summary>
		/// A logon trigger.
		/// </summary>
		Logon,
		/// <summary>
		/// Task registration triggers are used to start tasks when they are registered.
		/// </summary>
		TaskRegistration,
		/// <summary>
		/// An hourly triggers.
		/// </summary>
		Hourly,
		/// <summary>
		/// A daily trigger.
		/// </summary>
		Daily,
		/// <summary>
		/// A weekly trigger.
		/// </summary>
		Weekly,
		/// <summary>
		/// A monthly trigger.
		/// </summary>
		Monthly,
	}

	/// <summary>
	/// A trigger that has a delay property that allows a specified random amount of time to pass between when the triggering event occurs and when the task starts.
	/// </summary>
	public interface ITriggerDelay
	{
		/// <summary>
		/// Gets or sets the amount of time between when the event fires and when the task is started.
		/// </summary>
		TimeSpan Delay { get; set; }
	}

	/// <summary>
	/// An interface for triggers that have an associated user id.
	/// </summary>
	public interface ITriggerUserId
	{
		/// <summary>
		/// Gets or sets the identifier of the user. When the trigger fires, the task runs under the context of the specified user. The user can be defined by using one of the following formats: DomainName\UserName, UserName@DomainName, or UserName. Tasks are inactivated when the user they were created under is removed or, if the user is a domain user, when the password expires or when it is changed.
		/// </summary>
		string UserId { get; set; }
	}
}
