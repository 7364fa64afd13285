# Builds and tests the instrument framework under Mono, and starts the program.
# The stand-in device registry is copied to a writable folder so runs leave the checkout clean.
RUN_DIR ?= $(CURDIR)/run
TEST_DIR := $(shell mktemp -d -u /tmp/cdf-test.XXXXXX)
FILTER ?=

export MONO_IOMAP := all

.PHONY: build test run clean

build:
	cd src && dotnet build -nologo -v q

test:
	mkdir -p $(TEST_DIR) && cp -r stubs/registry $(TEST_DIR)/registry
	MONO_REGISTRY_PATH=$(TEST_DIR)/registry CDF_EVENT_LOG=$(TEST_DIR)/EventLog.txt \
		xvfb-run -a dotnet test tests/Agilent.Cdf.Api.Tests.csproj -nologo $(if $(FILTER),--filter "$(FILTER)")
	rm -rf $(TEST_DIR)

clean:
	rm -rf src/bin src/obj tests/bin tests/obj tests/*/bin tests/*/obj stubs/*/bin stubs/*/obj stubs/native/build $(RUN_DIR)
