# Builds and tests the instrument framework under Mono, and starts the program.
# The stand-in device registry is copied to a writable folder so runs leave the checkout clean.
# The program and the example run in a screen culture (en-US unless LANG says otherwise): under the
# invariant culture the GUI would read its input as SCPI, where "M" means milli.
RUN_DIR ?= $(CURDIR)/run
TEST_DIR := $(shell mktemp -d -u /tmp/cdf-test.XXXXXX)
FILTER ?=

export MONO_IOMAP := all

.PHONY: build test run example clean

build:
	cd src && dotnet build -nologo -v q

test:
	cd examples/ExampleInstrument && dotnet build -nologo -v q
	mkdir -p $(TEST_DIR) && cp -r stubs/registry $(TEST_DIR)/registry
	MONO_REGISTRY_PATH=$(TEST_DIR)/registry CDF_EVENT_LOG=$(TEST_DIR)/EventLog.txt \
		xvfb-run -a dotnet test tests/Agilent.Cdf.Api.Tests.csproj -nologo $(if $(FILTER),--filter "$(FILTER)")
	rm -rf $(TEST_DIR)

run: build
	mkdir -p $(RUN_DIR) && cp -rn stubs/registry $(RUN_DIR)/
	LANG=$${LANG:-en_US.UTF-8} MONO_REGISTRY_PATH=$(RUN_DIR)/registry CDF_EVENT_LOG=$(RUN_DIR)/EventLog.txt \
		xvfb-run -a mono src/bin/Debug/net48/Agilent.Cdf.Api.exe

example:
	cd examples/ExampleInstrument && dotnet build -nologo -v q
	mkdir -p $(RUN_DIR) && cp -rn stubs/registry $(RUN_DIR)/
	LANG=$${LANG:-en_US.UTF-8} MONO_REGISTRY_PATH=$(RUN_DIR)/registry CDF_EVENT_LOG=$(RUN_DIR)/EventLog.txt \
		xvfb-run -a mono examples/ExampleInstrument/bin/Debug/net48/ExampleInstrument.exe

clean:
	rm -rf src/bin src/obj examples/*/bin examples/*/obj tests/bin tests/obj tests/*/bin tests/*/obj stubs/*/bin stubs/*/obj stubs/native/build $(RUN_DIR)
